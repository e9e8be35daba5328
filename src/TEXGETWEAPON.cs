/*
 * Shows a get-weapon banner: a fixed caption texture plus a chosen weapon texture, both drawn as
 * 640x480 sprites centred on the screen with a shared color and scale. set_text_flg starts a
 * slot's frame counter and records the weapon index. move advances each running counter by one per
 * Update and derives that slot's color and scale. draw_text draws both textures for every running
 * slot. weapon_set_num is a single field, so the most recent start picks the weapon image for all
 * slots.
 */
using System;
using Microsoft.Xna.Framework; 
using Microsoft.Xna.Framework.Graphics;

namespace jalvaNex
{
    class TEXGETWEAPON : TEX_base
    {
        const int J_MAX = 20;

        Texture2D TXT;
        /// <summary>
        /// Only indexes 0 to 5 are loaded, and indexes 0 and 1 use the same image.
        /// </summary>
        Texture2D[] TA = new Texture2D[10];

        SpriteBatch spriteBatch;

        Vector3[] scale_def = new Vector3[J_MAX];
        int[] scale_type = new int[J_MAX];
        int[] text_flg = new int[J_MAX];
        Vector4[] color_add = new Vector4[J_MAX];
        int weapon_set_num;

        public TEXGETWEAPON(Game game, EYE_STATE E, int Random_Seed)
            : base(J_MAX, game, E, Random_Seed)
        {
            this_game = game;
            rnd = new Random(Random_Seed);

            TXT = this_game.Content.Load<Texture2D>("TEX/get_weapon");

            TA[0] = this_game.Content.Load<Texture2D>("TEX/weapon_A01");
            TA[1] = this_game.Content.Load<Texture2D>("TEX/weapon_A01");
            TA[2] = this_game.Content.Load<Texture2D>("TEX/weapon_A02");
            TA[3] = this_game.Content.Load<Texture2D>("TEX/weapon_A03");
            TA[4] = this_game.Content.Load<Texture2D>("TEX/weapon_A04");
            TA[5] = this_game.Content.Load<Texture2D>("TEX/weapon_A05");

            //各配列初期化
            for (int j = 0; j < C_MAX; j++)
			{
			     flg[j] = false;
			     moved_flg[j] = false;
			     pos[j] = Vector3.Zero;
			     old_pos[j] = Vector3.Zero;
			     old_roll[j] = Vector3.Zero;
			     old_v[j] = Vector3.Zero;
			     roll[j] = Vector3.Zero;
			     scale[j] = Vector3.One;
			     scale_def[j] = Vector3.One;
			     speed[j] = Vector3.Zero;
			     accel[j] = Vector3.Zero;
			     action_timer[j] = 0;
			     lost_timer[j] = 0;
			     lost_timer_def[j] = 0;
			     move_roll[j] = Vector3.Zero;
			     roll_speed[j] = Vector3.Zero;
			     alfa[j] = -1;
			     color[j] = Vector4.One;
			}

			// A DrawOrder of 99 makes this draw after components with lower orders, so the banner
			// is painted over them.
			this.DrawOrder = 99;
        }

		protected override void LoadContent(){
            spriteBatch = new SpriteBatch(GraphicsDevice);
        }
		
		public override void Initialize ()
        {
             base.Initialize ();
        }
		
		public override void Update (GameTime gameTime)
        {
             move();
		}
		
		protected void move(){


            for (int i = 0; i < C_MAX; i++)
            {
                // text_flg is the frame counter: 0 means idle and 1 means just started, so the
                // first move sees 2.
                if (text_flg[i] > 0)
                {
                    text_flg[i]++;

                    // alpha is plain white at full opacity, so color changes only through the
                    // factors below.
                    Vector4 alpha = new Vector4(1, 1, 1, 1) * 1;
                    alpha.W = 1;

                    //270FRAME
                    float a = 45;
                    float b = 180;
                    float c = 45;

                    //45FRAME
                    if (text_flg[i] <= a)
                    {
                        // Frames up to 45: color ramps toward full while width grows to 1 and
                        // height shrinks to 1 from about 4.8 on the first update ((225 - 8) / 45
                        // at t = 2). The image unfolds from a thin, tall bar.
                        color[i] = alpha * text_flg[i] / a;
                        scale[i] = new Vector3(1, 1, 1);
                        scale[i].X *= (text_flg[i] / a);
                        scale[i].Z *= ((a * 5 - text_flg[i] * 4) / a);
                    }

                    //180FRAME
                    if (text_flg[i] > a && text_flg[i] <= a + b)
                    {
                        // Frames 46 to 225 hold full color and normal size.
                        color[i] = alpha;
                        scale[i] = new Vector3(1, 1, 1);
                    }

                    //45それ以下
                    if (text_flg[i] > a + b && text_flg[i] < a + b + c)
                    {
                        // Frames 226 to 269: color fades by (270 - t) / 45, while width swells to
                        // about 4.9 (44 * 5 / 45) and height drops to 1/45. At frame 270 no branch
                        // matches, so the frame-269 values stay for one more frame.
                        color[i] = alpha * ((a + b + c - text_flg[i])) / c;
                        scale[i] = new Vector3(1, 1, 1);
                        scale[i].X *= ((text_flg[i] - (a + b)) * 5 / c);
                        scale[i].Z *= (((a + b + c) - text_flg[i]) / c);

                    }
                    if (text_flg[i] > (a + b + c))
                    {
                        // At frame 271 the slot returns to idle with zero color, which stops it
                        // being drawn and lets set_text_flg start it again.
                        text_flg[i] = 0;
                        color[i] = Vector4.Zero;
                    }
                }

            }
		
		}

        public void set_text_flg(int i, int x)
        {
            // Calls for a slot that is still running are ignored, including the weapon index they
            // pass.
            if (text_flg[i] == 0)
            {
                // Forces a full garbage collection each time a slot starts.
                GC.Collect();
                text_flg[i] = 1;
                color[i] = Vector4.Zero;
                color_add[i] = Vector4.Zero;
                // x selects the TA entry drawn in the second pass, so it should be one of the
                // loaded indexes.
                weapon_set_num = x;
            }
        }

        public override void Draw(GameTime gameTime)
        {
            draw_text();
        }


        public void draw_text()
        {
            spriteBatch.Begin();

            // Pass 0 draws the caption and pass 1 draws the weapon image, both in one batch with
            // the same color and scale, so they animate together.
            for (int a = 0; a < 2; a++)
            {
                Texture2D mojiTEX;

                if (a == 0)
                { mojiTEX = TXT; }
                else
                { mojiTEX = TA[weapon_set_num]; }


                //TEXによる指定

                for (int i = 0; i < C_MAX; i++)
                {
                        if (text_flg[i] > 0)
                        {

                            Vector4 a_kei;


                            {
                                a_kei = color[i];
                            }

                            int x = 0;
                            int y = 0;


                            // Position and origin are both (320, 240) with a 640x480 source, so
                            // the sprite is centred on that point and scales about it. Scale X and
                            // Z become the sprite's width and height factors.
                            spriteBatch.Draw(mojiTEX,
                                     new Vector2(320,240),
                                     new Rectangle(x,y, 640,480),
                                     new Color(a_kei),
                                     0,
                                     new Vector2(320, 240),
                                    new Vector2(scale[i].X, scale[i].Z),
                                     SpriteEffects.None, 0);
                        }
                    
                }

            }

            spriteBatch.End();
        }

    }
}
