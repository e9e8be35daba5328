/*
 * Runs a key-configuration menu screen that lets the player bind input buttons to five actions,
 * then save, reload or reset those bindings. Update fades the screen in over 40 calls, and only
 * after that does config_update read input. Up and down move a cursor over eight rows. Rows 0 to 4
 * take the index of a pressed button, and rows 5 to 7 save, load or restore defaults. Drawing
 * layers a scrolling background, a stack of rotating ring sprites and the eight labelled rows with
 * two-digit button numbers. Bindings persist as five raw bytes in ./conf/config.txt, written and
 * read in the same fixed order.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

using System.IO;
namespace jalvaNex
{
    class MENU_CONFIG:MENU_BASE
    {
        /// <summary>
        /// Used three ways: as the ring layer count, as the size of the key_push and gia_roll
        /// arrays, and as the base when draw_number splits off the tens digit.
        /// </summary>
        private const int GIA_MAX = 10;
        private Texture2D tex;
        private Texture2D tex2;
        private Texture2D menu_tex;
        private int cursor;
        private float timer,timer_2;
        private float alfa;
        private float op_bg_1_scroll_timer;
        private float gia_roll_bg;
        /// <summary>
        /// Per-key latches for edge detection: an action fires only when its entry is false, then
        /// sets it true until the key is released. Indices 0, 2 and 8 are the only ones read.
        /// </summary>
        private bool[] key_push=new bool[GIA_MAX];
        private float[] gia_roll = new float[GIA_MAX];
        /// <summary>
        /// Slots hold 0 the scrolling background, 1 the digit sheet, 2 the cursor and header, 3 the
        /// large ring backdrop, 4 the ring layer, and 5 the row labels.
        /// </summary>
        private Texture2D[] textur_sub=new Texture2D[6];
        /// <summary>
        /// Button indices bound to each action. These defaults are restored exactly by cursor row 7
        /// in config_update.
        /// </summary>
        private int P_main = 3,P_charge= 2,P_sub = 7,P_sheld= 6,P_space=9;

        public MENU_CONFIG(Game game, All_effect AL):base(game,AL)
        {
            this_game=game;
            // Resetting here means the first Update already sees cleared timers and latched keys.
            re_set();
            menu_type=3;
            next_menu_type=1;
        }
        protected override void LoadContent()
        {
            tex=this_game.Content.Load<Texture2D >("TEX/START_BG");
            tex2 = this_game.Content.Load<Texture2D>("TEX/START_TITLE");
            menu_tex = this_game.Content.Load<Texture2D>( "TEX/start_menu" );
            textur_sub[0] = this_game.Content.Load<Texture2D>("TEX/key_config/OPBG1");
             textur_sub[1] = this_game.Content.Load<Texture2D>("TEX/key_config/stageclear");
             textur_sub[2] = this_game.Content.Load<Texture2D>("TEX/key_config/txtest2");
             textur_sub[3] = this_game.Content.Load<Texture2D>("TEX/key_config/GIAGB");
             textur_sub[4] = this_game.Content.Load<Texture2D>("TEX/key_config/GIA2");
             textur_sub[5] = this_game.Content.Load<Texture2D>("TEX/key_config/conf");
             
             
            base.LoadContent();
        }
        public override void re_set()
        {
            for(int i=0;i<GIA_MAX;i++)
            {
                // Starting every latch as pressed means a key still held when the menu opens must
                // be released before it can act.
                key_push[i]=true;
            }
            timer=0;timer_2=0;
            alfa=0;
            cursor=0;
            op_bg_1_scroll_timer=0;
            gia_roll_bg=0;
            for(int i =0;i<GIA_MAX;i++)
            {
                gia_roll[i]=0;
            }
            base.re_set();
        }
        public override void Update(GameTime gameTime)
        {
            // Once flg becomes non-zero (set after saving), both the fade and all input handling
            // stop.
            if(flg==0)
            {
                // timer climbs 2.5 per call and reaches 100 after 40 calls, the same count timer_2
                // waits before input is handled. alfa therefore ends at exactly 1.
                if(timer<100)
                {
                    timer+=2.5f;
                }
                if(timer_2<40)
                {
                    timer_2++;
                }
                else
                {
                    config_update(gameTime);
                }
            }
            alfa=timer/100;
        }
        public override void Draw(GameTime gameTime)
        {
            draw_config();
        }
        private void draw_config()
        {
            sprite.Begin(SpriteBlendMode.AlphaBlend);
            // Advances one pixel per draw and wraps after passing 480, the screen height, so the
            // two copies below always tile the full 640x480 screen.
            op_bg_1_scroll_timer++;
            if(op_bg_1_scroll_timer>480)
            {
                op_bg_1_scroll_timer=0;
            }
            sprite.Draw(textur_sub[0],new Vector2(0,0),new Rectangle(0,0,640,480),Color.White,0,Vector2.Zero,1,SpriteEffects.None,0.5f);
            // This copy slides down from y = scroll and is cropped by the same amount. The next
            // copy fills the gap above, starting at y = scroll - 480. At scroll 100, one covers
            // 100..480 and the other covers -380..100. XNA clamps the 255 components to 1, so both
            // are white at 80% alpha.
            sprite.Draw(textur_sub[0], new Vector2(0, op_bg_1_scroll_timer), new Rectangle( 0,0, 640, 480-(int)op_bg_1_scroll_timer),
            new Color(new Vector4(255,255,255, 0.8f)), 0, Vector2.Zero, 1, SpriteEffects.None, 0.1f);
            sprite.Draw(textur_sub[0], new Vector2(0, -480+op_bg_1_scroll_timer), new Rectangle(0,0, 640, 480),
            new Color(new Vector4(255, 255, 255, 0.8f)), 0, Vector2.Zero, 1, SpriteEffects.None, 0.1f);

            sprite.End();

            draw_GIA_sub(new Vector2(320, 240));



            sprite.Begin();
            sprite.Draw(textur_sub[2], new Vector2(0, 0), new Rectangle(200,100  ,200, 100),
            Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0);
            // The cursor marker sits 40 pixels lower per row, matching the 40-pixel Y_My step
            // between label rows starting at Y_s = 120. Cursor 7 lands at y 400 on the last label.
            float Y_kugiri=40*cursor;
            float Y_s = 120;
            float Y_My=40;
            float scl=0.6f;
            sprite.Draw(textur_sub[2], new Vector2(220, Y_kugiri+Y_s), new Rectangle(0,0, 100,100),
            Color.White, 0, Vector2.Zero, 0.5f, SpriteEffects.None, 0);

            // Labels come from 200x100 cells of the config sheet, picked by column and row
            // multiples, and are squashed to 60% height. Only rows 0 to 4 get a bound number
            // beside them.
            sprite.Draw(textur_sub[5],new Vector2(280,Y_s),new Rectangle(0*200,0*100,200,100),Color.White,0,Vector2.Zero,new Vector2(1*(float)1,scl),SpriteEffects.None,0);
            draw_number(P_main, new Vector2(450, Y_s), 0.5f);
            Y_s+=Y_My;
            sprite.Draw(textur_sub[5],new Vector2(280,Y_s),new Rectangle(1*200,0*100,200,100),Color.White,0,Vector2.Zero,new Vector2(1*(float)1,scl),SpriteEffects.None,0);
            draw_number(P_charge, new Vector2(450, Y_s), 0.5f);
            Y_s+=Y_My;
            sprite.Draw(textur_sub[5],new Vector2(280,Y_s),new Rectangle(2*200,0*100,200,100),Color.White,0,Vector2.Zero,new Vector2(1*(float)1,scl),SpriteEffects.None,0);
            draw_number(P_sub, new Vector2(450, Y_s), 0.5f);
            Y_s+=Y_My;
            sprite.Draw(textur_sub[5],new Vector2(280,Y_s),new Rectangle(0*200,1*100,200,100),Color.White,0,Vector2.Zero,new Vector2(1*(float)1,scl),SpriteEffects.None,0);
            draw_number(P_sheld, new Vector2(450, Y_s), 0.5f);
            Y_s+=Y_My;
            sprite.Draw(textur_sub[5],new Vector2(280,Y_s),new Rectangle(1*200,1*100,200,100),Color.White,0,Vector2.Zero,new Vector2(1*(float)1,scl),SpriteEffects.None,0);
            draw_number(P_space, new Vector2(450, Y_s), 0.5f);
            
           
            Y_s+=Y_My;
            sprite.Draw(textur_sub[5],new Vector2(280,Y_s),new Rectangle(0*200,2*100,200,100),Color.White,0,Vector2.Zero,new Vector2(1*(float)1,scl),SpriteEffects.None,0);
            Y_s+=Y_My;
            sprite.Draw(textur_sub[5],new Vector2(280,Y_s),new Rectangle(1*200,2*100,200,100),Color.White,0,Vector2.Zero,new Vector2(1*(float)1,scl),SpriteEffects.None,0);
            Y_s+=Y_My;
            sprite.Draw(textur_sub[5],new Vector2(280,Y_s),new Rectangle(0*200,3*100,200,100),Color.White,0,Vector2.Zero,new Vector2(1*(float)1,scl),SpriteEffects.None,0);
            Y_s+=Y_My;
            
            sprite.End();

        }
        private void draw_GIA_sub(Vector2 P)
        {
            // The backdrop turns 0.1 degrees per draw, wrapping at 360. It is always centred on
            // screen at 320,240 rather than at P.
            gia_roll_bg+=0.1f;
            if(gia_roll_bg>360)
            {
                gia_roll_bg=0;
            }
            sprite.Begin(SpriteBlendMode.AlphaBlend);
            sprite.Draw(textur_sub[3],new Vector2(320,240),new Rectangle(0, 0,1024, 1024),
            new Color(new Vector4(255,255,255, 0.5f)), MathHelper.ToRadians(-gia_roll_bg) ,new Vector2(512,512), 1, SpriteEffects.None, .0f);   
            // Layer i turns 0.2/(i+1) degrees per draw and is scaled 4/(i+1). Layer 0 is scale 4
            // turning 0.2 degrees, and layer 9 is scale 0.4 turning 0.02 degrees. The loop runs
            // from layer 9 down to layer 0.
            for(int i=GIA_MAX-1;i>-1;i--)
            {
                gia_roll[i]+=0.2f/(i+1);
                if(gia_roll[i]>360)
                {
                    gia_roll[i]=0;
                }
                sprite.Draw(textur_sub[4],P,new Rectangle(0, 0,512, 512),
                Color.White, MathHelper.ToRadians(-gia_roll[i]) ,new Vector2(256,256), 4.0f/(i+1), SpriteEffects.None, .0f);   
            }

            sprite.End();
        }
        /// <summary>
        /// Draws x as two digits, tens then ones, each 50*S pixels further right than the last.
        /// Values over 999 are capped, and the hundreds digit is dropped, not drawn. For x = 37:
        /// hundreds is 0, tens is 37/10 = 3, ones is 7. At S = 0.5 the digits land 25 and 50 pixels
        /// right of P.
        /// </summary>
        public void draw_number(int x,Vector2 P,float S)
        {
            Vector2 MAE=new Vector2(50*S,0);
            if(x>999)
            {
                x=999;
            }
            int I=x;
            I/=100;
            x-=I*100;
            I=x/GIA_MAX;
            x-=I*GIA_MAX;

            set_parcent_part_sub(I,P+MAE,S);
            I=x;
            
            set_parcent_part_sub(I,P+MAE+MAE,S);
            
        }
        /// <summary>
        /// Digit cells are 100x100 on the digit sheet. Digits 0 to 5 sit in the row at y 200, and 6
        /// to 9 in the row at y 300. For example, 7 reads from x 100, y 300. This variant stretches
        /// width to twice the height scale.
        /// </summary>
        public void set_parcent_part_sub(int dx,Vector2 P,float S)
        {
            if(dx<6)
            {
                sprite.Draw(textur_sub[1],P,new Rectangle(dx*100,200,100,100),Color.White,0,Vector2.Zero,new Vector2(S*2, S),SpriteEffects.None,0);
            }
            else
            {
                sprite.Draw(textur_sub[1],P,new Rectangle((dx-6)*100,300,100,100),Color.White,0,Vector2.Zero,new Vector2(S*2, S),SpriteEffects.None,0);
            }
        }
        /// <summary>
        /// Same digit lookup as set_parcent_part_sub, but with a uniform scale S.
        /// </summary>
        public void set_parcent_part(int dx,Vector2 P,float S)
        {
            if(dx<6)
            {
                sprite.Draw(textur_sub[1],P,new Rectangle(dx*100,200,100,100),Color.White,0,Vector2.Zero,S,SpriteEffects.None,0);
            }
            else
            {
                sprite.Draw(textur_sub[1],P,new Rectangle((dx-6)*100,300,100,100),Color.White,0,Vector2.Zero,S,SpriteEffects.None,0);
            }
        }
        private void config_update(GameTime gameTime)
        {
            // Bit 1 of get_key_log(1) moves the cursor up and bit 2 moves it down. Each direction
            // is latched separately in key_push[8] and key_push[2], so one press moves one row.
            // The cursor is clamped to rows 0..7.
            if((all_e.key.get_key_log(1) &1)==1)
            {
                if(key_push[8]==false)
                {
                    key_push[8]=true;
                    cursor--;
                    if(cursor<0)
                    {
                        cursor=0;
                    }
                    
                }
            }
            else
            {
                key_push[8]=false;
            }
            if((all_e.key.get_key_log(1) &2)==2)
            {
                if(key_push[2]==false)
                {
                    key_push[2]=true;
                    cursor++;
                    if(cursor>7)
                    {
                        cursor=7;
                    }
                    
                }
            }
            else
            {
                key_push[2]=false;
            }

            // Every button index reported pushed in this frame is assigned in turn. If several are
            // down at once, the highest index wins. Cursor rows 5 to 7 ignore this loop.
            for (int i=0;i<all_e.key.get_MAX();i++)
            {
                if (all_e.key.but_push(i))
                {
                    if(cursor==0)
                    {
                        P_main=i;
                    }
                    if(cursor==1)
                    {
                        P_charge=i;
                    }
                    if(cursor==2)
                    {
                        P_sub=i;
                    }
                    if(cursor==3)
                    {
                        P_sheld=i; 
                    }
                    if(cursor==4)
                    {
                        P_space=i;
                    }
                }
            }

            // Decide is latched through key_push[0], so holding it triggers the selected row once.
            if(all_e.key.Deci_push(2))
            {
                if(key_push[0]==false)
                {
                    key_push[0]=true;
                    if(cursor==5)
                    {
                        save_config();
                        next_menu_type=1;
                        all_e.se.play_se_ex(3);
                        // Setting flg ends all further Update processing for this menu. Loading
                        // does not set flg, so the screen stays interactive.
                        flg=1;
                        
                    }
                    if(cursor==6)
                    {
                        load_config();
                        next_menu_type=1;
                        all_e.se.play_se_ex(4);
                    }
                    if(cursor==7)
                    {
                        P_main=3;
                         P_charge= 2;
                         P_sub = 7;
                         P_sheld= 6;
                         P_space=9;
                    }
                }
            }
            else
            {
                key_push[0]=false;
            }
        }

        private void save_config()
        {
            // The path is relative to the process working directory. The folder is created on
            // first save, and FileMode.Create replaces any earlier file.
            DirectoryInfo dir=new DirectoryInfo("./conf");
            if(dir.Exists==false)
            {
                dir.Create();
            }
            string fileName = "./conf/config.txt";
            FileStream file = new FileStream(fileName, FileMode.Create, FileAccess.Write);

            // Each binding is cast to one byte, keeping only its low 8 bits. The order main, sub,
            // charge, sheld, space differs from the on-screen row order, and load_config must read
            // it in this same order.
            file.WriteByte((byte)P_main);
            file.WriteByte((byte)P_sub);
            file.WriteByte((byte)P_charge);
            file.WriteByte((byte)P_sheld);
            file.WriteByte((byte)P_space);

            file.Close();
        }
        public void load_config()
        {
        string fileName = "./conf/config.txt";
        // FileMode.Open throws if the file does not exist yet. FileStream.ReadByte returns -1 for
        // any read past the end of a shorter file.
        FileStream file = new FileStream(fileName, FileMode.Open, FileAccess.Read);

        P_main=file.ReadByte();
        P_sub=file.ReadByte();
        P_charge=file.ReadByte();
        P_sheld=file.ReadByte();
        P_space=file.ReadByte();

        file.Close();
    }

}
}
