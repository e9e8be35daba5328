/*
 * Runs the replay-selection menu: after a short fade-in it scans the rep folder for replay files
 * of the chosen stage, reads each file's score, and lets the player move through the list and
 * between stages with the arrow keys. Update counts timer and timer_2, makes the first scan on the
 * fifth update and handles input only after forty. Keys act on the press through the key_push
 * latches. Confirming or cancelling sets flg to 1, and next_menu_type names the next menu (300 to
 * play, 1 to go back). draw_rep_list sets rep_found, which the confirm key reads, so confirm acts
 * only after a draw has seen at least one file.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System.IO;

namespace jalvaNex
{
    class MENU_REPLAY : MENU_BASE
    {
        /// <summary>
        /// GIA_MAX sizes both the ring array and key_push, which is indexed by key bit values up to
        /// 8. It is also the threshold between the stage and arena labels.
        /// </summary>
        const int GIA_MAX=10;
        /// <summary>
        /// Number of bytes skipped between a replay file's header and its score field in
        /// load_replay_point.
        /// </summary>
        const int BF_MAX = 144000;
        SpriteBatch spriteBatch;
        SpriteFont test_font;
        Texture2D tex;
        Texture2D tex2;
        Texture2D menu_tex;
        float timer = 0;
        float timer_2 = 0;
        float alfa = 0;

        /// <summary>
        /// Values 1 to 6 are normal stages and 11 to 16 are arena stages; the arrow keys reach no
        /// others.
        /// </summary>
        private int replay_stage_selecter = 1;//リプレイしたいステージの選択変数

        //リプレイファイルのリスト
        private string[] RepFN_list = new string[100];
        /// <summary>
        /// RepFN_point[i] holds the score read from the file named in RepFN_list[i]; both arrays
        /// have 100 slots.
        /// </summary>
        private int[] RepFN_point = new int[100];

        private float op_bg_1_scroll_timer=0;

        /// <summary>
        /// A latch stays true while its key is held, so an action fires once per press rather than
        /// on every held update.
        /// </summary>
        private bool[] key_push = new bool[GIA_MAX];

        //backgroundの螺旋の回転変数
        private float gia_roll_bg = 0;
        private float[] gia_roll = new float[GIA_MAX];



        private Texture2D[] textur_sub = new Texture2D[6];


        int rep_counter;//リプレイカウント
        int rep_counter_MAX;//リプレイファイルの数

        /// <summary>
        /// Set by draw_rep_list and read by the confirm key in rep_file_setting.
        /// </summary>
        bool rep_found;//リプレイ発見

        public MENU_REPLAY(Game game, All_effect AL)
            : base(game, AL)
        {
            this_game = game;
            // re_set runs here so every latch starts true before the first Update.
            re_set();
            menu_type = 4;
            next_menu_type = 1;
            
        }


        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(this.GraphicsDevice);
            test_font = this_game.Content.Load<SpriteFont>("SpriteFont1");

            tex = this_game.Content.Load<Texture2D>("TEX/START_BG");
            tex2 = this_game.Content.Load<Texture2D>("TEX/START_TITLE");
            menu_tex = this_game.Content.Load<Texture2D>("TEX/start_menu");

            // In order: the scrolling background, the digit sheet, the corner panel, the large
            // rotating backdrop and the ring.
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
            for (int i = 0; i < GIA_MAX; i++)
            {
                // Starting every latch as pressed means a key still held from the previous menu
                // must be released before it acts here.
                key_push[i] = true;
            }

            timer = 0;
            timer_2 = 0;
            alfa = 0;
            op_bg_1_scroll_timer = 0;


            gia_roll_bg = 0;
            for (int i = 0; i < GIA_MAX; i++)
            {
                gia_roll[i] = 0;
            }


            base.re_set();

        }


        public override void Update(GameTime gameTime)
        {
            if (flg == 0)
            {

                // timer reaches 100 after 40 updates, so alfa goes from 0 to 1 over the same 40
                // updates that timer_2 waits.
                if (timer < 100)
                {
                    timer += 2.5f;
                }
                if (timer_2 < 40)
                {
                    // The file list for stage 1 is built once, on the fifth update of each visit.
                    if (timer_2 == 5)
                    {
                        replay_stage_selecter = 1;
                        get_rep_file_name();

                    }
                    timer_2++;
                }
                else
                {
                    // Input is accepted only after the 40-update intro has finished.
                    rep_file_setting();
                }
            }
            alfa = timer / 100;
            return;
        }

        /// <summary>
        /// Reads key bits from get_key_log(1): 1 is up, 2 is down, 4 is left and 8 is right, and
        /// each bit uses the key_push slot with the same number.
        /// </summary>
        public void rep_file_setting()
        {
            int max = 6;


            //上キーが押されている
            if ((all_e.key.get_key_log(1) & 1) == 1)
            {
                //プッシュされていなくてリプレイファイルのリストが何行か存在する
                if (key_push[1] == false && rep_counter > 0)
                {
                    // The cursor stops at the first file rather than wrapping.
                    rep_counter--;
                }
                key_push[1] = true;
            }
            else
            {
                key_push[1] = false;
            }


            //下キーが押されている
            if ((all_e.key.get_key_log(1) & 2) == 2)
            {
                //プッシュされてなくてリプレイデータのファイル数が現在値より大きい
                if (key_push[2] == false && rep_counter < rep_counter_MAX - 1)
                {
                    // The cursor stops at the last file; with no files the limit is -1, so the
                    // cursor stays at 0.
                    rep_counter++;
                }
                key_push[2] = true;
            }
            else
            {
                key_push[2] = false;
            }


            //右キー
            if ((all_e.key.get_key_log(1) & 8) == 8)
            {
                //リプレイは通常ステージ
                if (key_push[8] == false && replay_stage_selecter < max + 1)
                {
                    // Stepping right past stage 6 gives 7, which jumps to arena stage 11.
                    replay_stage_selecter++;
                    if (replay_stage_selecter == max + 1)
                    {
                        replay_stage_selecter = 11;
                    }
                    // Each stage change rescans the folder and resets the cursor to the first
                    // file.
                    get_rep_file_name();
                }
                    //リプレイはプレイヤーアリーナステージ
                else if (key_push[8] == false && replay_stage_selecter < max + 11)
                {
                    // Within the arena range, stepping right past 16 wraps back to stage 1.
                    replay_stage_selecter++;
                    if (replay_stage_selecter == max + 11)
                    {
                        replay_stage_selecter = 1;
                    }
                    get_rep_file_name();
                }
                key_push[8] = true;
            }
            else
            {
                key_push[8] = false;
            }

            //左キーが押された
            if ((all_e.key.get_key_log(1) & 4) == 4)
            {
                //リプレイファイルは通常ステージ
                if (key_push[4] == false && replay_stage_selecter > 0 && replay_stage_selecter < max + 1)
                {
                    // Stepping left from stage 1 gives 0, which wraps to arena stage 16.
                    replay_stage_selecter--;
                    if (replay_stage_selecter == 0)
                    {
                        replay_stage_selecter = max + 10;
                    }
                    get_rep_file_name();
                }
                    //リプレイファイルはプレイヤーアリーナステージ
                else if (key_push[4] == false && replay_stage_selecter > 10)
                {
                    // Stepping left from arena stage 11 gives 10, which drops back to normal stage
                    // 6.
                    replay_stage_selecter--;
                    if (replay_stage_selecter == 10)
                    {
                        replay_stage_selecter = max;
                    }
                    get_rep_file_name();
                }
                key_push[4] = true;
            }
            else
            {
                key_push[4] = false;
            }
            if (all_e.key.Deci_push(2))
            {
                if (key_push[0] == false)
                {
                    key_push[0] = true;
                    {
                        // Only a list with at least one file, as last seen by draw_rep_list, moves
                        // on to menu type 300 and plays sound effect 3.
                        if (rep_found == true)
                        {
                            next_menu_type = 300;
                            all_e.se.play_se_ex(3);
                            flg = 1;
                        }

                    }
                }
            }
            else
            {
                key_push[0] = false;
            }
            if (all_e.key.Cancel_push(1))
            {
                if (key_push[3] == false)
                {
                    key_push[3] = true;
                    all_e.se.play_se_ex(4);
                    // Cancel leaves for menu type 1 whether or not any files were found.
                    next_menu_type = 1;

                    flg = 1;
                    return;
                }

            }
            else
            {
                key_push[3] = false;
            }


        }

        public string get_rep_name()
        {
            // An out-of-range cursor returns slot 0 instead; slots are not cleared between scans.
            if (rep_counter > -1 && rep_counter < rep_counter_MAX)
            {
                return RepFN_list[rep_counter];
            }
            else
            {
                return RepFN_list[0];
            }
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        public override void Draw(GameTime gameTime)
        {
            // The background is drawn first so the list text appears over it.
            draw_config();
            draw_rep_list();
            return;
        }

        private void draw_rep_list()
        {
            spriteBatch.Begin();
            //カレントステージの表示
            if (replay_stage_selecter < GIA_MAX)
            {
                spriteBatch.DrawString(test_font, "STAGE : " + replay_stage_selecter, new Vector2(250, 100), Color.White);
            }
            else
            {
                spriteBatch.DrawString(test_font, "ARENA_STAGE : " + (replay_stage_selecter - GIA_MAX), new Vector2(250, 100), Color.White);
            }

            //リプレイファイルがあった
            if (rep_counter_MAX > 0)
            {
                rep_found = true;
                int top_num = 0;
                // Six rows are shown. Once the cursor passes row 5 the window scrolls so the
                // cursor stays on the bottom row; for example, rep_counter 8 shows files 3 to 8.
                if (rep_counter > 5)
                    top_num = rep_counter - 5;

                int length = 6;
                // Near the end of a short list fewer than six rows remain: with 4 files and
                // top_num 0, length becomes 4.
                if (length > rep_counter_MAX - top_num)
                {
                    length = rep_counter_MAX - top_num;

                }

                for (int i = top_num; i < top_num + length; i++)
                {
                    spriteBatch.DrawString(test_font, "name : " + RepFN_list[i], new Vector2(250, 150 + 50 * (i - top_num)), Color.White);
                    spriteBatch.DrawString(test_font, "point : " + RepFN_point[i], new Vector2(450, 150 + 50 * (i - top_num)), Color.White);
                }

                //カレントの表示
                int temp = rep_counter;
                // The marker row follows the window, so it is rep_counter capped at 5.
                if (rep_counter > 5)
                    temp = 5;
                spriteBatch.DrawString(test_font, "[>", new Vector2(225, 150 + 50 * temp), Color.White);
            }
            else
            {
                rep_found = false;
                spriteBatch.DrawString(test_font, "NOT FOUND REPLAY", new Vector2(250, 150), Color.White);
            }

            spriteBatch.End();
        }



        void get_rep_file_name()
        {

            rep_counter = 0;
            int rep_count = 0;

            // Lists files starting with replay_ in the rep folder under the working directory,
            // then keeps names containing _st, the stage number and .txt. _st1.txt does not occur
            // in _st11.txt, so normal and arena stages stay apart.
            System.IO.DirectoryInfo di = new System.IO.DirectoryInfo("./rep");
            string filter = "replay_*";
            foreach (FileInfo f1 in di.GetFiles(filter))
            {
                //ファイル名に一致するのが含まれていたら
                if (f1.Name.Contains("_st" + replay_stage_selecter + ".txt") == true)
                {
                    RepFN_list[rep_count] = f1.Name;
                    // The score is read as each name is stored, which keeps RepFN_point aligned
                    // with RepFN_list.
                    load_replay_point(rep_count);
                    rep_count++;
                }
            }

            // Entries left in the arrays from earlier scans are ignored because every loop stops
            // at rep_counter_MAX.
            rep_counter_MAX = rep_count;

            return;
        }

        void load_replay_point(int repc)
        {
            int a;
            int point;
            if (repc > -1)
            {

                // File layout: seven header bytes, then BF_MAX bytes skipped one at a time, then a
                // length byte, then that many bytes whose first four form the score.
                string filename = "./rep/" + RepFN_list[repc];
                FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read);

                a = fs.ReadByte();//1
                a = fs.ReadByte();//2
                a = fs.ReadByte();//3
                a = fs.ReadByte();//4
                a = fs.ReadByte();//5
                a = fs.ReadByte();//6
                a = fs.ReadByte();//7

                for (int i = 0; i < BF_MAX; i++)
                {
                    a = (byte)fs.ReadByte();
                }

                a = fs.ReadByte();
                byte[] point_bytes = new byte[a];
                fs.Read(point_bytes, 0, a);
                // BitConverter uses the machine's byte order, which is little-endian on typical
                // PCs.
                point = BitConverter.ToInt32(point_bytes, 0);

                RepFN_point[repc] = point;

                fs.Close();
            }
        }

        private void draw_config()
        {
            sprite.Begin(SpriteBlendMode.AlphaBlend);


            // The offset advances once per draw and runs 0 to 480, so the scroll speed follows the
            // draw rate.
            op_bg_1_scroll_timer++;
            if (op_bg_1_scroll_timer > 480)
                op_bg_1_scroll_timer = 0;


            sprite.Draw(textur_sub[0],
                        new Vector2(0, 0),
                        new Rectangle(0, 0, 640, 480),
                        Color.White,
                        0.0f,
                        Vector2.Zero,

                        1,
                        SpriteEffects.None,
                        0.5f);
            // Two copies stacked vertically, one starting at the offset and cropped to fit, the
            // other 480 pixels higher, together cover the 640x480 screen until the offset wraps.
            sprite.Draw(textur_sub[0],
                        new Vector2(0, op_bg_1_scroll_timer),
                        new Rectangle(0, 0, 640, 480-(int)op_bg_1_scroll_timer),
                        new Color(new Vector4(255, 255, 255, 0.8f)),
                        0.0f,
                        Vector2.Zero,

                        1,
                        SpriteEffects.None,
                        0.1f);
            // A Color built from a Vector4 clamps each part to 0..1, so 255 gives full white and
            // the alpha is 0.8.
            sprite.Draw(textur_sub[0],
                        new Vector2(0, -480 + op_bg_1_scroll_timer),
                        new Rectangle(0, 0, 640, 480),
                        new Color(new Vector4(255, 255, 255, 0.8f)),
                        0.0f,
                        Vector2.Zero,

                        1,
                        SpriteEffects.None,
                        0.1f);
            sprite.End();


            // The rings are drawn centred on screen, between the background and the corner panel.
            draw_GIA_sub(new Vector2(320, 240));

            sprite.Begin();
            // Draws the 250x100 area starting at y 200 of textur_sub[2] in the top-left corner.
            sprite.Draw(textur_sub[2],
                        new Vector2(0, 0),
                        new Rectangle(0, 200, 250, 100),
                        Color.White,
                        0.0f,
                        Vector2.Zero,

                        1,
                        SpriteEffects.None,
                        0.0f);

            sprite.End();

        }

        private void draw_GIA_sub(Vector2 P)
        {
            // Angles are kept in degrees and converted when drawn; the backdrop turns 0.1 degrees
            // per draw and resets after 360.
            gia_roll_bg += 0.1f;
            if (gia_roll_bg > 360)
                gia_roll_bg = 0;


            sprite.Begin(SpriteBlendMode.AlphaBlend);

            // The 1024-pixel backdrop turns about its own centre at half alpha, placed at the
            // screen centre regardless of P.
            sprite.Draw(textur_sub[3],
                        new Vector2(320, 240),
                        new Rectangle(0, 0, 1024, 1024),
                        new Color(new Vector4(255, 255, 255, 0.5f)),
                        MathHelper.ToRadians(-gia_roll_bg),
                        new Vector2(512, 512),

                        1,
                        SpriteEffects.None,
                        0.0f);

            // Ring i turns 0.2/(i+1) degrees per draw at scale 4/(i+1): ring 0 is four times size
            // and fastest, and ring 9 is 0.4 times size and slowest. Counting down draws the
            // smallest ring first, so larger rings are drawn over it.
            for (int i = GIA_MAX - 1; i > -1; i--)
            {
                gia_roll[i] += 0.2f / (i + 1);
                if (gia_roll[i] > 360)
                    gia_roll[i] = 0;

                sprite.Draw(textur_sub[4],
                   P,
                    new Rectangle(0, 0, 512, 512),
                    Color.White,
                    MathHelper.ToRadians(-gia_roll[i]),
                    new Vector2(256, 256),

                    4f/(i+1),
                    SpriteEffects.None,
                    0.0f);

            }
            sprite.End();
        }

        /// <summary>
        /// Clamps x to 999 and splits off the hundreds, then draws the tens and ones. For example,
        /// 457 draws 5 at P + (50S, 0) and 7 at P + (100S, 0).
        /// </summary>
        public void draw_number(int x, Vector2 P, float S)
        {
            int y;
            int z;
            Vector2 temp = new Vector2(50 * S, 0);
            if (x > 999)
                x = 999;

            y = x;

            y = y / 100;
            x = x - y * 100;
            z = x / 10;
            x = x - z * 10;
            set_parcent_part_sub(z, P + temp, S);
            z = x;

            set_parcent_part_sub(z, P + temp + temp, S);
        }


        /// <summary>
        /// Digit cells are 100 pixels square: digits 0 to 5 sit on the row at y 200 and 6 to 9 on
        /// the row at y 300, so 7 uses the cell at (100, 300). The cell is drawn twice as wide as
        /// it is tall.
        /// </summary>
        public void set_parcent_part_sub(int dx, Vector2 P, float S)
        {
            if (dx < 6)
            {
                sprite.Draw(textur_sub[1],
                    P,
                    new Rectangle(100 * dx, 200, 100, 100),
                    Color.White,
                    0.0f,
                    Vector2.Zero,
                    new Vector2(S*2, S),

                    SpriteEffects.None,
                    0.0f);
            }
            else
            {
                sprite.Draw(textur_sub[1],
                    P,
                    new Rectangle(100 * (dx - 6), 300, 100, 100),
                    Color.White,
                    0.0f,
                    Vector2.Zero,
                    new Vector2(S*2, S),

                    SpriteEffects.None,
                    0.0f);
            }
        }

        /// <summary>
        /// Uses the same cell lookup as set_parcent_part_sub but scales evenly by S.
        /// </summary>
        public void set_parcent_part(int dx, Vector2 P, float S)
        {
            if (dx < 6)
            {
                sprite.Draw(textur_sub[1],
                    P,
                    new Rectangle(100 * dx, 200, 100, 100),
                    Color.White,
                    0.0f,
                    Vector2.Zero,
                    S,

                    SpriteEffects.None,
                    0.0f);
            }
            else
            {
                sprite.Draw(textur_sub[1],
                    P,
                    new Rectangle(100 * (dx - 6), 300, 100, 100),
                    Color.White,
                    0.0f,
                    Vector2.Zero,
                    S,

                    SpriteEffects.None,
                    0.0f);
            }
        }



    }
}
