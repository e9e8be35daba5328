/*
 * Animates text slots cut from one font atlas, each slot being two adjacent 100x100 cells drawn
 * either side of the screen centre. set_text_flg starts slot i. move advances its timer by 10 per
 * Update and derives a base color, an additive color and a scale over three phases: a fade-in, a
 * hold, and a 100-unit fade-out, with the first two lengths depending on the slot number.
 * draw_text draws three passes per running slot: one with normal blending using color, then two
 * additive ones using color_add that spread wider and grow as the timer rises.
 */
using System;
using Microsoft.Xna.Framework; 
using Microsoft.Xna.Framework.Graphics;

namespace jalvaNex
{
	class TXTEFFECT : TEX_base
	{
        const int J_MAX = 20;

		Texture2D TXT_FONT;

		SpriteBatch spriteBatch;
		
		Vector3[] scale_def = new Vector3[J_MAX];
        int[] scale_type = new int[J_MAX];
        int[] text_flg = new int[J_MAX];
        Vector4[] color_add = new Vector4[J_MAX];
		
		public TXTEFFECT(Game game, EYE_STATE E, int Random_Seed)
            : base(J_MAX, game, E, Random_Seed)
        {
            this_game = game;
            rnd = new Random(Random_Seed);

            TXT_FONT = this_game.Content.Load<Texture2D>("TEXTEFFECT/TEXT_FONT_TEX");
			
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

			this.DrawOrder = 97;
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
                if (text_flg[i] > 0)
                {
                    // The timer runs 1, 11, 21 and so on, so the phase lengths below are in timer
                    // units, which is ten times the number of updates.
                    text_flg[i]+=10;

                    // The base color is grey 0.4 with full alpha, and add_col tints the additive
                    // passes toward blue.
                    Vector4 col = new Vector4(1, 1, 1, 1) * 0.4f;
                    col.W = 1;
                    Vector4 add_col = new Vector4(0.2f, 0.4f, 0.6f, 1);

                    //200FRAME
                    float a = 200;
                    // Fade-in length is 200 by default, 500 for slots 0, 7 and 8, and 700 for
                    // slots 2, 4, 5 and 6.
                    switch (i)
                    {
                        case 0:
                        case 7:
                        case 8:
                            //500FRAME
                            a = 500;
                            break;
                    }
                    switch (i)
                    {
                        case 2:
                        case 4:
                        case 5:
                        case 6:
                            //700FRAME
                            a = 700;
                            break;
                    }

                    if (text_flg[i] < a)
                    {
                        // During fade-in both colors ramp with t/a, width grows to 1 and height
                        // shrinks from about 5 to 1. Example: a = 200, t = 101 gives color 0.505
                        // of col, X = 0.505 and Z = (1000 - 404) / 200 = 2.98.
                        color[i] = col * text_flg[i]/a;
                        color_add[i] = add_col * text_flg[i] / a;
                        scale[i] = new Vector3(1, 1, 1);
                        scale[i].X *= (text_flg[i] /a);
                        scale[i].Z *= ((a * 5 - text_flg[i] * 4)/a);
                        
                    }

                    //1000FRAME
                    switch (i)
                    {
                        // Adds the hold length: 1000 for slots 0, 7 and 8, and 600 for the rest,
                        // with slots 2, 4, 5 and 6 getting another 600 below. Fade-out therefore
                        // starts at 1500, 1900 or 800. Between the end of fade-in and that point
                        // no branch runs, so the last fade-in color and scale stay in place.
                        case 0:
                        case 7:
                        case 8:
                            //1000FRAME
                            a+= 1000;
                            break;
                        default:
                            //600FRAME
                            a+= 600;
                            break;
                    }
                    switch (i)
                    {
                        case 2:
                        case 4:
                        case 5:
                        case 6:
                            a+= 600;
                            break;
                    }

                    //100それ以下
                    if (text_flg[i] > a)
                    {                        
                        // Over the next 100 units both colors fade by (a + 100 - t) / 100, width
                        // swells toward 5 and height drops toward 0.
                        color[i] = col * ((a + 100) - text_flg[i])/100;
                        color_add[i] = add_col * ((a + 100) - text_flg[i]) / 100;
                        scale[i] = new Vector3(1, 1, 1);
                        scale[i].X *= ((text_flg[i] - a) * 5 / 100);
                        scale[i].Z *= (((a + 100) - text_flg[i])/ 100);
                       
                    }
                    // Example for slot 1 (fade-out starts at 800): t = 801 is in fade-out, and t =
                    // 901 is past 900, so the slot resets to idle.
                    if (text_flg[i] > a + 100)
                    {
                        text_flg[i] = 0;
                        color[i] = Vector4.Zero;

                    }
                }

            }
		
		}
		
        public void set_text_flg(int i)
        {
            // A slot that is still running cannot be restarted. Starting a slot forces a full
            // garbage collection.
            if (text_flg[i] == 0)
            {
                GC.Collect();
                text_flg[i] = 1;
                color[i] = Vector4.Zero;
                color_add[i] = Vector4.Zero;
            }
        }

        public override void Draw(GameTime gameTime)
        {
            draw_text();
        }

        public void draw_text()
        {

            // Pass 0 uses alpha blending with color, and passes 1 and 2 use additive blending with
            // color_add. Each pass opens and closes its own batch.
            for (int a = 0; a < 3; a++)
            {
                Texture2D mojiTEX;
                if (a == 0)
                {
                    mojiTEX = TXT_FONT;
                    spriteBatch.Begin();
                }
		        else
		        {
                    mojiTEX = TXT_FONT;
                    spriteBatch.Begin(SpriteBlendMode.Additive);
		        }
		        


                for (int i = 0; i < C_MAX; i++)
                { 
                        if (text_flg[i] > 0)
                        {

                            Vector4 a_kei;

		                    if (a == 0)
			                    {a_kei = color[i];}
		                    else
			                {a_kei = color_add[i];}

                            float b;

                            // b sets how far the two halves sit from the centre and b1 sets their
                            // scale, and both are 2 in pass 0. Example: pass 2 at t = 600 gives b
                            // = 2.12 and b1 = 2.12 + 0.04 * 4 = 2.28, so the halves sit at 320 ±
                            // 106.
                            b = (2 + .01f * a * ((float)text_flg[i] / 100));
                            float b1;
                            b1 = (b + .02f * a * ((float)text_flg[i] / 300) * ((float)text_flg[i] / 300));
                            

                            int x = 0;
                            // Atlas layout: slots 0 to 3 sit in column x = 0, slots 4 to 7 at x =
                            // 200, and slot 8 upward at x = 400, with rows 100 apart. Each slot
                            // uses the cells at x and x + 100.
                            int y = 0; if (i <= 3)
                            {  y = 100 * i;  }
                            if (i > 3)
                            {
                                y = 100 * (i - 4); x = 200;
                            }
                            if (i > 7)
                            {
                                y = 100 * (i - 8); x = 400;
                            }



                            // The (50, 50) origin centres each cell on its drawing point, so
                            // scaling spreads it evenly.
                            spriteBatch.Draw(mojiTEX,
                                   new Vector2(320 - (50 * b), 240),
                                   new Rectangle(x, y, 100, 100),
                                   new Color(a_kei),
                                   0,
                                   new Vector2(50, 50),
                                   new Vector2(scale[i].X, scale[i].Z) * b1,
                                   SpriteEffects.None, 0);


                            spriteBatch.Draw(mojiTEX,
                                   new Vector2(320 + (50 * b), 240),
                                   new Rectangle(x + 100, y, 100, 100),
                                   new Color(a_kei),
                                   0,
                                   new Vector2(50, 50),
                                   new Vector2(scale[i].X, scale[i].Z) * b1,
                                   SpriteEffects.None, 0);
                        }
                   
                }

            spriteBatch.End();

            }
        }

	}
}
