/*
 * Runs the whole game: the constructor and Initialize build the graphics settings, the optional
 * DirectInput joystick, the XACT audio banks, the shared All_effect state and every menu, and
 * Update then drives music fading, menu transitions, system keys and either gameplay or menu-time
 * input capture. Each frame's input is packed into two bytes of key_buffer: buttons at the even
 * slot and directions at the odd slot. Those bytes go to the stage through all_e.key and are
 * written with the seed, stage, difficulty, weapons and scores to a replay file when a live game
 * ends. Playback loads such a file into the same buffer instead of sampling input. Every
 * menu-to-menu and menu-to-game switch goes through BLACK_OUT: the switch is started while its
 * flag is 0, carried out once the flag reads 2, and then marked with 3.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace jalvaNex
{
    /// <summary>
    /// 電光報道アイギスプロジェクト
    /// 起動スレッド
    /// </summary>
    public class Game1 : Game
    {
        // リプレイ保存用添字の最大
        private const int BF_MAX = 144000;

        // 各種グラフィック
        private SpriteBatch spriteBatch;    // スプライト描画
        private SpriteFont test_font;       // テスト表示
        Texture2D sub_tex;      // システムテクスチャ
        /// <summary>
        /// Drawn additively in Draw over the whole screen, tinted by all_e's damage colour,
        /// whenever that colour is non-zero outside the menus.
        /// </summary>
        Texture2D damage_tex;   // ダメージ表現用テクスチャ

        // リプレイ保存用変数群
        private string stage_start_time;    // ゲーム開始時間(ファイル名用
        /// <summary>
        /// Set from the replay menu when the next menu type is 300; load_replay prefixes it with
        /// "./rep/".
        /// </summary>
        private string RepFN;               // リプレイ用ファイル名
        /// <summary>
        /// These four values are filled only by load_rep_file_main and are pushed into all_e by
        /// set_rep_state during playback.
        /// </summary>
        private float start_score = 0;      // ゲーム開始時の得点
        private float start_cap = 0;        // ゲーム開始時の所持金
        private int start_cre = 0;          // ゲーム開始時のコンティニュー数
        private int start_stock = 0;        // ゲーム開始時のREBIRTH数

        /// <summary>
        /// These flags give edge detection in the pause menu, so holding a key moves the cursor or
        /// confirms only once per press.
        /// </summary>
        private bool push_up;   // メニュー画面操作に使う上キー
        private bool push_down; // メニュー画面操作に使う下キー
        private bool push_Z;    // メニュー画面操作に使うｚキー
        private bool push_X;    // メニュー画面操作に使うｘキー

        // リプレイ保存用バッファの添字
        private int kb_index;

        // 入力処理に使うジョイスティック
        Microsoft.DirectX.DirectInput.Device joystick;

        // 音周り関係
        private AudioEngine audioEngine;        // オーディオエンジン
        private WaveBank waveBank;              // Wave格納用バンク
        private SoundBank soundBank;            // cue格納用バンク
        /// <summary>
        /// Holds the current music cue; every music change first stops it immediately and then
        /// replaces it with a new cue from soundBank.
        /// </summary>
        private Cue cue;
        private AudioCategory music_Category;   // 音量制御カテゴリ(音楽)
        /// <summary>
        /// 0 makes music_volume raise music_vol each update, and 1 makes it lower the volume; other
        /// values leave it unchanged.
        /// </summary>
        private int fade_out_music;             // 曲をフェードアウトさせるために使うフラグ
        /// <summary>
        /// Kept within 0 to 1 by music_volume; at 0.01 per update, a fade from full volume to
        /// silence takes 100 updates.
        /// </summary>
        private float music_vol;                // フェードアウトさせる

        // デバッグ要素
        /// <summary>
        /// デバッグ要素のマネージャ
        /// </summary>
        DebugManager debugManager;
        /// <summary>
        /// FPS表示を行うコンポーネント
        /// </summary>
        FpsCounter fpsCounter;
        /// <summary>
        /// 処理時間計測を行うコンポーネント
        /// </summary>
        TimeRuler timerRuler;
        

        /// <summary>
        /// Created in the constructor; F4 in sys_key calls ToggleFullScreen on it.
        /// </summary>
        private GraphicsDeviceManager graphics;  // フルスクリーン、ウインドウモード切り替え用
        private EYE_STATE eye_state;        // 画面表示部
        private SCLSVR_cancel sclscr;       // スクリプト管理
        private STAGE_BASE stage;           // ステージクラス
        private All_effect all_e;           // 全体エフェクト
        /// <summary>
        /// 0 means live play and 1 means playback from a file; menu_update sets it from the next
        /// menu type (99 sets 0; 200 and 300 set 1).
        /// </summary>
        private int replay_flg;             // リプレイフラグ
        /// <summary>
        /// Set true by game_end once the stage is disposed, so main_update does nothing until
        /// game_start sets it back to false.
        /// </summary>
        private bool dispose_flg;           // ゲーム終了用フラグ
        /// <summary>
        /// Pause works by negating this value, so 1 and -1 swap while 0 stays 0, which makes the
        /// pause key inert in menus.
        /// </summary>
        private int game_mode;              // ゲーム状態(0:メニュー 1:ゲーム中 -1:一時停止)
        /// <summary>
        /// Advanced by 4 each Draw while paused and wrapped at 360, so it is used as an angle in
        /// degrees.
        /// </summary>
        private float stop_timer;           // ゲーム一時停止時のテクスチャ明滅で使うタイマー

        /// <summary>
        /// Holds whichever menu component is currently in Components; menu_update and game_end
        /// remove or replace it.
        /// </summary>
        private MENU_BASE menu;     // メニュー用クラス
        private MENU_LOGO logo;     // タイトルロゴメニュー
        private MENU_END end;       // エンディングメニュー
        private MENU_START start;   // 難易度、REBIRTH等、のメニュー
        private MENU_WEAPON weapon; // 3機体の選択メニュー
        private MENU_CONFIG conf;   // コンフィグ表示メニュー
        private MENU_REPLAY replay; // リプレイ選択メニュー
        /// <summary>
        /// When get_flg returns 0, no transition is running and one may be started. When it returns
        /// 2, the caller performs the switch and then sets the flag to 3.
        /// </summary>
        private BLACK_OUT black; // ブラックアウト管理クラス

        // ランダムシード取得
        private System.Random rnd;
        /// <summary>
        /// Drawn from 0 to 99 in game_start and passed to all_e and the stage. It is stored as one
        /// byte in a replay, and playback replaces it with the recorded value.
        /// </summary>
        private int Random_Seed;
        /// <summary>
        /// Holds the menu type chosen by the last finished menu; game_start reads it to choose a
        /// random replay (200) or the named one (300).
        /// </summary>
        private int next;

        /// <summary>
        /// コンテンツの読み込み
        /// </summary>
        protected override void LoadContent()
        {
            // The volume starts fading down; menu_update or game_end set it to 0 when a cue is
            // actually played.
            fade_out_music = 1;
            // soundBank already exists here because Initialize creates it before calling
            // base.Initialize, which is what calls LoadContent. The cue is fetched only and is not
            // played.
            cue = soundBank.GetCue("menu");

            spriteBatch = new SpriteBatch(GraphicsDevice);

            // テキスト
            test_font = Content.Load<SpriteFont>("SpriteFont1");    // テスト表示用

            sub_tex = Content.Load<Texture2D>(@"TEX/sub_system_tex");    // システムテクスチャ
            damage_tex = Content.Load<Texture2D>(@"TEX/damage_ef");
            
            GC.Collect();
        }

        protected override void UnloadContent()
        {
            // Releases every asset loaded through Content, including the font and both textures.
            Content.Unload();
        }

        /// <summary>
        /// コンフィグの値を読み込む
        /// </summary>
        private void load_config()
        {
            // The file holds raw bytes, one joystick button index each, in this order: main, sub,
            // charge, shield, space. A missing file makes the FileStream constructor throw.
            string file_name = "./conf/config.txt";
            System.IO.FileStream fs = new System.IO.FileStream(file_name, System.IO.FileMode.Open, System.IO.FileAccess.Read);
            // ReadByte returns -1 at end of stream, so a file shorter than five bytes stores -1 in
            // the remaining fields.
            P_main  = fs.ReadByte();
            P_sub   = fs.ReadByte();
            P_charge= fs.ReadByte();
            P_sheld = fs.ReadByte();
            P_space = fs.ReadByte();
            fs.Close();
        }

        /// <summary>
        /// These defaults apply until load_config overwrites them; Initialize and game_start both
        /// call it.
        /// </summary>
        private int P_main   = 3;
        private int P_charge = 2;
        private int P_sub    = 7;
        private int P_sheld  = 6;
        private int P_space  = 9;

        // キーの押しっぱなし検知用
        private bool[] pushed_key = new bool[100];
        public bool[] pushed_tenkey = new bool[10];

        /// <summary>
        /// リプレイ登録
        /// </summary>
        private void save_replay()
        {
            // Each value is truncated to int and turned into 4 bytes in the platform's byte order,
            // and load_rep_file_main reads them back with BitConverter.ToInt32.
            byte[] stage_score_byte = System.BitConverter.GetBytes((int)all_e.get_stage_score());
            byte[] score_byte = System.BitConverter.GetBytes((int)all_e.get_score());
            byte[] cap_byte = System.BitConverter.GetBytes((int)all_e.get_cap());
            byte[] start_score_byte = System.BitConverter.GetBytes((int)all_e.get_start_score());
            byte[] start_cap_byte = System.BitConverter.GetBytes((int)all_e.get_start_cap());

            System.IO.DirectoryInfo di = new System.IO.DirectoryInfo("./rep");

            // The name combines stage_start_time with the stage number, and FileMode.Create
            // replaces an existing file of the same name, so two saves of the same stage within
            // the same minute keep only the later one.
            string the_f_name = "./rep/replay_" + stage_start_time + "_st" + all_e.stage_number + ".txt";
            System.IO.FileStream fs = new System.IO.FileStream(the_f_name, System.IO.FileMode.Create, System.IO.FileAccess.Write);
                // The layout is: seed, stage, difficulty, hard setting, three weapon bytes, the
                // whole key buffer, five length-prefixed ints, then stock and credit. With 4-byte
                // ints this comes to 7 + 144000 + 25 + 2 = 144034 bytes. The byte casts keep only
                // the low 8 bits.
                fs.WriteByte((byte)Random_Seed);
                fs.WriteByte((byte)all_e.stage_number);
                fs.WriteByte((byte)(int)all_e.get_dif());
                fs.WriteByte((byte)(int)all_e.get_hard());
                fs.WriteByte((byte)all_e.get_jiki_weapon(0));
                fs.WriteByte((byte)all_e.get_jiki_weapon(1));
                fs.WriteByte((byte)all_e.get_jiki_weapon(2));
                // The full buffer is written however far kb_index got; slots not reached still
                // hold the zeros set in game_start.
                for (int i = 0; i < BF_MAX; i++)
                {
                    fs.WriteByte(key_buffer[i]);
                }
                // The length prefix lets the reader allocate an array of the exact size before
                // reading each int.
                fs.WriteByte((byte)stage_score_byte.Length);
                fs.Write(stage_score_byte, 0, stage_score_byte.Length);
                fs.WriteByte((byte)score_byte.Length);
                fs.Write(score_byte, 0, score_byte.Length);
                fs.WriteByte((byte)cap_byte.Length);
                fs.Write(cap_byte, 0, cap_byte.Length);
                fs.WriteByte((byte)start_score_byte.Length);
                fs.Write(start_score_byte, 0, start_score_byte.Length);
                fs.WriteByte((byte)start_cap_byte.Length);
                fs.Write(start_cap_byte, 0, start_cap_byte.Length);
                fs.WriteByte((byte)all_e.get_start_jiki_stock());
                fs.WriteByte((byte)all_e.get_start_credit());
            fs.Close();
        }

        /// <summary>
        /// ランダムリプレイファイルコール
        /// </summary>
        private void load_replay_random()
        {
            // Counts the files matching auto_rep_* and picks index 0 to num-1, since Random.Next
            // excludes its upper bound; for example, 3 files give auto_rep_0 to auto_rep_2. With
            // no files, Next(0, 0) returns 0 and the open throws if auto_rep_0.txt is absent.
            int num = 0;
            System.IO.DirectoryInfo di = new System.IO.DirectoryInfo("./rep/auto");
            string keyword = "auto_rep_*";
            foreach (System.IO.FileInfo fi in di.GetFiles(keyword))
            {
                num++;
            }
            string the_f_name = "./rep/auto/auto_rep_" + rnd.Next(0, num) + ".txt";
            load_rep_file_main(the_f_name);


        }
        /// <summary>
        /// リプレイファイルコール
        /// </summary>
        private void load_replay()
        {
            // RepFN has already been set by menu_update from the replay menu before game_start
            // reaches this.
            load_rep_file_main("./rep/"+RepFN);
        }

        /// <summary>
        /// ファイルオープン処理(メインリプレイ)
        /// </summary>
        /// <param name="fileName"></param>
        private void load_rep_file_main(string fileName)
        {

            // Reads fields in exactly the order save_replay writes them, so any change to one must
            // be mirrored in the other.
            System.IO.FileStream fs = new System.IO.FileStream(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read);

            // This overwrites the seed game_start just drew, because game_start loads the file
            // before passing Random_Seed to all_e and the stage.
            Random_Seed = fs.ReadByte();
            all_e.stage_number = fs.ReadByte();
            all_e.set_dif(fs.ReadByte());
            all_e.set_hard(fs.ReadByte());

            int the_c;
            the_c = fs.ReadByte();
            all_e.set_jiki_weapon(0, the_c);
            the_c = fs.ReadByte();
            all_e.set_jiki_weapon(1, the_c);
            the_c = fs.ReadByte();
            all_e.set_jiki_weapon(2, the_c);
            for (int i = 0; i < BF_MAX; i++)
            {
                key_buffer[i] = (byte)fs.ReadByte();
            }
            // Playback starts again from the first frame pair.
            kb_index = 0;
            int t_atai;

            t_atai = fs.ReadByte();
            byte[] stage_score_byte = new byte[t_atai];
            fs.Read(stage_score_byte, 0, t_atai);

            t_atai = fs.ReadByte();
            byte[] score_byte = new byte[t_atai];
            fs.Read(score_byte, 0, t_atai);

            t_atai = fs.ReadByte();
            byte[] cap_byte = new byte[t_atai];
            fs.Read(cap_byte, 0, t_atai);

            // Only the start score and start cap are converted to ints and kept, for
            // set_rep_state; ToInt32 needs at least 4 bytes in each array.
            t_atai = fs.ReadByte();
            byte[] start_score_byte = new byte[t_atai];
            fs.Read(start_score_byte, 0, t_atai);
            start_score = System.BitConverter.ToInt32(start_score_byte, 0);
            
            t_atai = fs.ReadByte();
            byte[] start_cap_byte = new byte[t_atai];
            fs.Read(start_cap_byte, 0, t_atai);
            start_cap = System.BitConverter.ToInt32(start_cap_byte, 0);

            // Stock and credit are single bytes, written last by save_replay.
            start_stock = fs.ReadByte();
            start_cre = fs.ReadByte();

            fs.Close();

        }


        /// <summary>
        /// 記録されているスコアや残機等を適用
        /// </summary>
        private void set_rep_state()
        {
            // game_start calls this after all_e.re_set, so the recorded starting score, cap, stock
            // and credit replace the values the reset just set.
            all_e.set_start_score_cap(start_score, start_cap);
            all_e.set_start_stock_credit(start_stock, start_cre);
        }

        /// <summary>
        /// システムキー
        /// </summary>
        public void sys_key()
        {
            KeyboardState ks = Keyboard.GetState();
            if (joystick != null)
            {
                
                // CurrentJoystickState polls the device at the time of the call.
                Microsoft.DirectX.DirectInput.JoystickState js = joystick.CurrentJoystickState;
                byte[] buttons = js.GetButtons();

                bool jpause = false;

                // DirectInput marks a pressed button with the high bit, 128. The space key and the
                // configured P_space button act as one pause input.
                if (ks.IsKeyDown(Keys.Space) || buttons[P_space] == 128)
                {
                    jpause = true;
                }
                if (jpause)
                {
                    // pushed_key[0] stays true while the input is held, so one press toggles pause
                    // or ends a replay only once.
                    if (!pushed_key[0])
                    {
                        if (replay_flg == 0)
                        {
                            // In live play this swaps 1 and -1 to pause or resume, and resets
                            // stop_timer so the pause blink starts from angle 0. In playback the
                            // same key ends the replay and blocks saving.
                            game_mode = -game_mode;
                            stop_timer = 0;
                        }
                        else
                        {
                            all_e.set_ESC_flg(true);
                            all_e.save_replay_flg = 0;
                        }
                    }
                    pushed_key[0] = true;
                }
                else
                {
                    pushed_key[0] = false;
                }
            }
            else
            {
                if (ks.IsKeyDown(Keys.Space))
                {
                    if (!pushed_key[0])
                    {
                        if (replay_flg == 0)
                        {
                            game_mode = -game_mode;
                            stop_timer = 0;
                        }
                        else
                        {
                            all_e.set_ESC_flg(true);
                            all_e.save_replay_flg = 0;
                        }
                    }
                    pushed_key[0] = true;
                }
                else
                {
                    pushed_key[0] = false;
                }
            }
            // pushed_key[1] gives edge detection, so holding F4 toggles the screen mode once.
            if (ks.IsKeyDown(Keys.F4))
            {

                if (!pushed_key[1])
                {
                    graphics.ToggleFullScreen();
                }
                pushed_key[1] = true;
            }
            else
            {
                pushed_key[1] = false;
            }
            // Escape has no edge detection; every frame it is held re-raises the ESC flag and
            // clears the replay-save flag.
            if ( ks.IsKeyDown(Keys.Escape) )
            {
                all_e.set_ESC_flg(true);
                all_e.save_replay_flg = 0;
            }
            // Passes the possibly changed mode to all_e each frame so the shared state sees a
            // pause at once.
            all_e.set_game_mode(game_mode);
            // The pause menu is handled here because Update skips main_update and base.Update
            // while game_mode is -1.
            if (game_mode == -1)
            {
                stop_update();
            }

        }

        private void stop_update()
        {
            KeyboardState ks = Keyboard.GetState();
            bool jup = false;
            bool jdown = false;
            bool jfire = false;
            bool jcansel = false;
            if (joystick != null)
            {
                Microsoft.DirectX.DirectInput.JoystickState js = joystick.CurrentJoystickState;
                int[] hatswitch = js.GetPointOfView();
                
                byte[] buttons = js.GetButtons();
                // POV values are hundredths of a degree, so 0, 4500 and 31500 are up, up-right and
                // up-left. An analog Y beyond ±hit_Volume (2000 of the ±5000 range) also counts as
                // up.
                if (hatswitch[0] == 0 || hatswitch[0] == 4500 || hatswitch[0] == 31500 || js.Y < -hit_Volume)
                {
                    jup = true;
                }
                if (hatswitch[0] == 18000 || hatswitch[0] == 13500 || hatswitch[0] == 22500 || js.Y > hit_Volume)
                {
                    jdown = true;
                }

                // The pause menu uses fixed buttons 2 and 1 for confirm and cancel, not the
                // configured indices that key_log uses.
                if (buttons[2] == 128)
                {
                    jfire = true;
                }
                if (buttons[1] == 128)
                {
                    jcansel = true;
                }
            }

            if ( jup || ks.IsKeyDown(Keys.Up) )
            {
                if (!push_up)
                {
                    // The cursor moves by one step per press; its range is kept by all_e.
                    all_e.set_cursor_pos(-1);
                }
                push_up = true;
            }
            else
            {
                push_up = false;
            }
            if ( jdown || ks.IsKeyDown(Keys.Down) )
            {
                if (!push_down)
                {
                    all_e.set_cursor_pos(1);
                }
                push_down = true;
            }
            else
            {
                push_down = false;
            }
            // The cursor is read after this frame's up and down moves, so a move and a confirm in
            // the same frame act on the new position.
            int cursor = all_e.get_cursor_pos();
            if ( jfire || ks.IsKeyDown(Keys.Z) )
            {
                if (!push_Z)
                {
                    // Cursor 0 resumes play. Cursor 1 raises the game-over flag and resumes,
                    // spending a credit only when one is left and this is not practice. Cursor 2
                    // resumes and raises the ESC flag; cursors 1 and 2 also block replay saving.
                    if (cursor == 0)
                    {
                        game_mode = 1;
                        all_e.set_game_mode(game_mode);
                    }
                    if (cursor == 1)
                    {
                        if (all_e.get_credit() > 0)
                        {
                            if (all_e.stage_practice == 0)
                            {
                                all_e.set_credit(all_e.get_credit() - 1);
                            }
                        }
                        all_e.set_game_over_flg(1);
                        game_mode = 1;
                        all_e.set_game_mode(game_mode);
                        all_e.save_replay_flg = 0;
                    }
                    if (cursor == 2)
                    {
                        game_mode = 1;
                        all_e.set_game_mode(game_mode);
                        all_e.set_ESC_flg(true);
                        all_e.save_replay_flg = 0;
                    }
                }
                push_Z = true;
            }
            else
            {
                push_Z = false;
            }
            if ( jcansel || ks.IsKeyDown(Keys.X) )
            {
                if (!push_X)
                {
                    // Cancel simply resumes play, like choosing cursor 0.
                    game_mode = 1;
                    all_e.set_game_mode(game_mode);
                }
                push_X = true;
            }
            else
            {
                push_X = false;
            }
        }

        /// <summary>
        /// キー入力取得
        /// </summary>
        public void key_log()
        {
            byte key = 0;
            // kb_index steps by 2 from 0, so recording stops when it reaches 143998. That leaves
            // 71999 frame pairs, roughly 20 minutes at 60 updates per second.
            if (kb_index+1 >= (BF_MAX-2) )
            {
                return;
            }
            // ボタン入力情報取得部
            KeyboardState ks = Keyboard.GetState();
            // Button bits: Z or P_main is 1, X or P_sub is 2, C or P_charge is 4, LeftShift or
            // P_sheld is 8, and Space or P_space is 128. For example, Z with LeftShift gives 9.
            key = 0;
            if (ks.IsKeyDown(Keys.Z))
            {
                key |= (1); 
            }
            if (ks.IsKeyDown(Keys.X))
            {
                key |= (2); 
            }
            if (ks.IsKeyDown(Keys.C))
            {
                key |= (4); 
            }
            if (ks.IsKeyDown(Keys.LeftShift))
            {
                key |= (8); 
            }
            if (ks.IsKeyDown(Keys.Space))
            {
                key |= (128);
            }

            if (joystick != null)
            {
                Microsoft.DirectX.DirectInput.JoystickState js = joystick.CurrentJoystickState;
                byte[] buttons = js.GetButtons();
                // Copies raw button bytes into all_e.key, stopping at whichever is shorter, the
                // device's button count or the key object's get_MAX.
                for (int i = 0; i < buttons.Length; i++)
                {
                    if(all_e.key.get_MAX() <= i) {
                        break;
                    }
                    all_e.key.set_button(i, buttons[i]);
                }
                if (buttons[P_main] == 128)
                {
                    key |= (1);
                }
                if (buttons[P_sub] == 128)
                {
                    key |= (2);
                }
                if (buttons[P_charge] == 128)
                {
                    key |= (4);
                }
                if (buttons[P_sheld] == 128)
                {
                    key |= (8);
                }
                if (buttons[P_space] == 128)
                {
                    key |= (128);
                }
            }
            // The button byte goes to the even slot and the direction byte to the odd slot after
            // it.
            key_buffer[kb_index] = key;
            // key の初期化をして、方向キーの入力取得
            key = 0;
            // Direction bits: up 1, down 2, left 4, right 8.
            if (ks.IsKeyDown(Keys.Up))
            {
                key |= (1); 
            }
            if (ks.IsKeyDown(Keys.Down))
            {
                key |= (2); 
            }
            if (ks.IsKeyDown(Keys.Left))
            {
                key |= (4); 
            }
            if (ks.IsKeyDown(Keys.Right))
            {
                key |= (8);
            }
            if (joystick != null)
            {
                Microsoft.DirectX.DirectInput.JoystickState js = joystick.CurrentJoystickState;
                int[] hatswitch = js.GetPointOfView();
                // A diagonal hat value sets two bits; for example, 4500 sets up and right, giving
                // 9.
                if (hatswitch[0] == 0 || hatswitch[0] == 4500 || hatswitch[0] == 31500 || js.Y < -hit_Volume)
                {
                    key |= (1); 
                }
                if (hatswitch[0] == 18000 || hatswitch[0] == 13500 || hatswitch[0] == 22500 || js.Y > hit_Volume)
                {
                    key |= (2);
                }

                if (hatswitch[0] == 27000 || hatswitch[0] == 31500 || hatswitch[0] == 22500 || js.X < -hit_Volume)
                {
                    key |= (4);
                }
                if (hatswitch[0] == 9000 || hatswitch[0] == 4500 || hatswitch[0] == 13500 || js.X > hit_Volume)
                {
                    key |= (8);
                }
            }
            key_buffer[kb_index + 1] = key;

        }

        /// <summary>
        /// Uses the same bound as key_log, so kb_index never passes 143998 and kb_index + 1 always
        /// stays inside key_buffer.
        /// </summary>
        public void add_kb_index()
        {
            if (kb_index+1 >= BF_MAX-2 )
            {
                return;
            }
            kb_index += 2;
        }

        /// <summary>
        /// 起動時に使用可能なマルチサンプリング(アンチエイリアス)を設定する
        /// </summary>
        /// <param name="sender">使用されていない</param>
        /// <param name="e">グラフィック系の設定、アダプタでサンプリング回数</param>
        private void graphics_PreparingDeviceSettings(object sender, PreparingDeviceSettingsEventArgs e)
        {   // 4、2の順にできるだけアンチエイリアスを使えるか調べる
            // Tries four samples, then two, against the current display format; if neither is
            // supported, the presentation parameters keep their existing multisample settings.
            PresentationParameters p = e.GraphicsDeviceInformation.PresentationParameters;
            GraphicsAdapter adapter = e.GraphicsDeviceInformation.Adapter;
            SurfaceFormat format = adapter.CurrentDisplayMode.Format;
            MultiSampleType[] mst = new MultiSampleType[] {
                MultiSampleType.FourSamples,
                MultiSampleType.TwoSamples,
            };

            foreach (MultiSampleType ms in mst)
            {
                int level;
                if (adapter.CheckDeviceMultiSampleType(DeviceType.Hardware, format, false, ms, out level))
                {
                    // Quality 0 is requested for whichever sample count passed the check.
                    p.MultiSampleQuality = 0;
                    p.MultiSampleType = ms;
                    break;
                }
            }
        }


        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {

            // デバッグ
            //デバッグ情報のコンポーネント
            debugManager = new DebugManager(this);
            Components.Add(debugManager);

            //FPS表示のコンポーネント
            fpsCounter = new FpsCounter(this);
            Components.Add(fpsCounter);
            // DrawOrder 100 makes these overlays draw after components with lower orders.
            fpsCounter.DrawOrder = 100;

            timerRuler = new TimeRuler(this);
            Components.Add(timerRuler);
            timerRuler.DrawOrder = 100;

            /* ここから下はジョイスティックの初期化 */
            Microsoft.DirectX.DirectInput.DeviceList dl = Microsoft.DirectX.DirectInput.Manager.GetDevices(Microsoft.DirectX.DirectInput.DeviceClass.GameControl, Microsoft.DirectX.DirectInput.EnumDevicesFlags.AttachedOnly);
            // Only the first attached game controller is used; with none, joystick stays null and
            // every input path falls back to the keyboard.
            foreach (Microsoft.DirectX.DirectInput.DeviceInstance di in dl)
            {
                joystick = new Microsoft.DirectX.DirectInput.Device(di.InstanceGuid);
                break;
            }
                
            if (joystick != null)
            {
                foreach (Microsoft.DirectX.DirectInput.DeviceObjectInstance doi in joystick.Objects)
                {
                    // Every axis is given the range ±MaxAxisVolume, which makes hit_Volume a 40%
                    // deflection threshold.
                    if ((doi.ObjectId & (int)Microsoft.DirectX.DirectInput.DeviceObjectTypeFlags.Axis) != 0)
                        joystick.Properties.SetRange(Microsoft.DirectX.DirectInput.ParameterHow.ById, doi.ObjectId, new Microsoft.DirectX.DirectInput.InputRange(-MaxAxisVolume, MaxAxisVolume));
                }
                joystick.Properties.AxisModeAbsolute = true;
                // NonExclusive with Background lets the device be read even when the window is not
                // in front.
                joystick.SetCooperativeLevel(this.Window.Handle, Microsoft.DirectX.DirectInput.CooperativeLevelFlags.NonExclusive | Microsoft.DirectX.DirectInput.CooperativeLevelFlags.Background);
                joystick.Acquire();
            }
            /* およそここまで */

            // サウンド処理
            audioEngine = new AudioEngine("Content\\fenlarex2.xgs");
            // A streaming wave bank with offset 0 and packet size 16.
            waveBank = new WaveBank(audioEngine, @"Content\Wave Bank.xwb",0,16);
            soundBank = new SoundBank(audioEngine, @"Content\Sound Bank.xsb");

            // music_volume sets this category's volume every update, so the 1 set here applies
            // only until the first Update.
            music_Category = audioEngine.GetCategory("Default");
            music_Category.SetVolume(1);
            audioEngine.Update();// 音量調節
            
            // 画面管理と全体パラメータ用
            eye_state = new EYE_STATE(graphics);
            // all_e must exist before the menus, since each menu constructor takes it.
            all_e = new All_effect(this, eye_state, 0);
            all_e.dispose_set();
            
            // ↓メニュー画面用
            logo = new MENU_LOGO(this, all_e);
            end = new MENU_END(this, all_e);
            start = new MENU_START(this, all_e);
            weapon = new MENU_WEAPON(this, eye_state, all_e);
            conf = new MENU_CONFIG(this, all_e);
            replay = new MENU_REPLAY(this, all_e);

            // The joystick button map is read here and read again in game_start; conf loads its
            // own copy.
            load_config();
            conf.load_config();

            // 起動時ロゴメニュー
            menu = logo;
            // Only the logo menu and the blackout component are added at start; other menus are
            // added when menu_update switches to them.
            Components.Add(menu);
            black = new BLACK_OUT(this,all_e);
            Components.Add(black);
            // リプレイ保存用バッファ初期化
            for (int i = 0; i < BF_MAX; i++ )
            {
                key_buffer[i] = 0;
            }
            // Recording starts from the first frame pair.
            kb_index = 0;
            GC.Collect();

            // base.Initialize initializes the added components and then calls LoadContent, which
            // needs soundBank from above.
            base.Initialize();
        }

        /// <summary>
        /// Holds two bytes per frame, as written by key_log and consumed at kb_index and kb_index +
        /// 1.
        /// </summary>
        protected byte[] key_buffer = new byte[BF_MAX];
        /// <summary>
        /// The ± range given to every joystick axis in Initialize.
        /// </summary>
        private readonly int MaxAxisVolume = 5000;//アナログスティック認識範囲
        /// <summary>
        /// The axis value beyond which a stick counts as a direction in key_log and stop_update.
        /// </summary>
        private readonly int hit_Volume = 2000;//アナログスティックの反応値
        // 音量調節関係
        protected void music_volume()
        {
            // Fade-in is twice as fast as fade-out: from 0 the volume reaches 1 in 50 updates, but
            // falls from 1 to 0 in 100.
            if (fade_out_music == 0)
            {
                music_vol += 0.02f;
            }
            if (fade_out_music == 1)
            {
                music_vol -= 0.01f;
            }
            if (music_vol > 1)
            {
                music_vol = 1;
            }
            if (music_vol < 0)
            {
                music_vol = 0;
            }
            // The category gets music_vol × 0.5, so full music volume is 0.5.
            // SoundEffect.MasterVolume is also set to 0.5 on every call.
            float all_music_vol = 0.5f;
            music_Category.SetVolume(music_vol * all_music_vol);

            SoundEffect.MasterVolume = all_music_vol;
        }



        /// <summary>
        /// ゲームの起動処理
        /// </summary>
        public Game1()
        {
            graphics = new GraphicsDeviceManager(this);

            
            Content.RootDirectory = "Content";
            
            // The layout assumes a 640×480 back buffer; Draw centres the damage effect at (320,
            // 240).
            graphics.PreferredBackBufferWidth = 640;
            graphics.PreferredBackBufferHeight = 480;

            // With a variable time step, Update and Draw run once per frame. TargetElapsedTime
            // only takes effect when IsFixedTimeStep is true.
            IsFixedTimeStep = false;
            TargetElapsedTime = TimeSpan.FromSeconds(1.0 / 60.0);

            // GraphicsDeviceManagerのイベント処理
            graphics.PreparingDeviceSettings += new EventHandler<PreparingDeviceSettingsEventArgs>(graphics_PreparingDeviceSettings);

            sclscr = new SCLSVR_cancel();
            // Used both for the per-game seed and to pick a random automatic replay.
            rnd = new Random();
        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            // The order matters: audio and fade first, then menu transitions, then system keys,
            // which may pause the game, and finally gameplay or menu input capture.
            timerRuler.StartFrame();

            audioEngine.Update();
            music_volume();
            menu_update();
            sys_key();
            // While paused, base.Update is skipped so every component freezes; the pause menu
            // already ran inside sys_key.
            if (game_mode != -1)
            {//game_modeが-1以外だったら更新処理を行う
                if (game_mode == 1)
                {
                    //ゲーム中は更新
                    main_update();
                }
                else
                {
                    //ゲーム中でない時でもキー入力は記録する
                    key_log();
                    // In menus kb_index does not advance, so slots 0 and 1 are rewritten each
                    // frame and menus read the live key state through all_e.key.
                    all_e.key.set_key_log(key_buffer[kb_index], key_buffer[kb_index + 1]);
                }
                base.Update(gameTime);
            }
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            // Clears to a dark grey (0.2 on each colour channel) before the components draw.
            GraphicsDevice.Clear(new Color(new Vector4(0.2f, 0.2f, 0.2f, 1.0f)));

            // Components draw first so the damage flash is laid over them.
            base.Draw(gameTime);

            // 赤く光るエフェクト(damage_tex使用)
            if ( game_mode != 0 && all_e.get_damage_color() != Vector4.Zero)
            {
                Color ef_color = new Color(all_e.get_damage_color());
                spriteBatch.Begin(SpriteBlendMode.Additive);
                // The origin (256, 256) is the centre of the 512-pixel region, placed at screen
                // centre and scaled 1.5 to 768 pixels, which covers the 640×480 screen.
                spriteBatch.Draw(damage_tex, new Vector2(320, 240),
                    new Rectangle(0, 0, 512, 512), ef_color, MathHelper.ToRadians(0),
                    new Vector2(256, 256), 1.5f, SpriteEffects.None, 0);
                spriteBatch.End();
            }
            if (game_mode == -1)
            {
                stop_timer += 4;
                if (stop_timer > 360)
                {
                    stop_timer -= 360;
                }
                // The sine's range of -1 to 1 is mapped to 0 to 1 and then squared. For example,
                // stop_timer 90 gives 1, 0 and 180 give 0.25, and 270 gives 0.
                float alp = (float)Math.Sin(MathHelper.ToRadians(stop_timer));
                alp = 0.5f + alp * 0.5f;
                alp *= alp;
            }
        }
        
        /// <summary>
        /// ゲーム中処理
        /// </summary>
        private void main_update()
        {
            // After game_end disposes the stage, this guard keeps the old stage from being touched
            // until game_start creates a new one.
            if (!dispose_flg)
            {
                // キー入力の取得(リプレイ中はバッファの内容を使う)
                if (replay_flg == 0)
                {
                    key_log();
                }
                // The current frame pair must reach the input object before add_kb_index moves on
                // to the next pair.
                stage.all_e.key.set_key_log(key_buffer[kb_index], key_buffer[kb_index + 1]);
                add_kb_index();

                // 画面揺れ処理
                eye_state.shake_update();

                // 音楽処理
                if (stage.get_music_flg() == -1)
                {
                    fade_out_music = 1;
                }
                //ステージ側から音楽の変更が要求されたとき
                if (stage.get_music_flg() > 0)
                {
                    cue.Stop(AudioStopOptions.Immediate);
                    if (stage.get_music_flg() == 1)
                    {
                        if (all_e.stage_practice == 1)
                        {
                            cue = soundBank.GetCue("stage4");
                        }
                        else
                        {
                            if (all_e.stage_number == 1)
                            {
                                cue = soundBank.GetCue("stage1 loop");
                            }
                            if (all_e.stage_number == 2)
                            {
                                cue = soundBank.GetCue("stage2 loop");
                            }
                            if (all_e.stage_number == 3)
                            {
                                cue = soundBank.GetCue("stage3 loop");
                            }
                            if (all_e.stage_number == 4)
                            {
                                cue = soundBank.GetCue("stage1++");
                            }
                            if (all_e.stage_number == 5)
                            {
                                cue = soundBank.GetCue("stage5 loop");
                            }
                            if (all_e.stage_number == 6)
                            {
                                cue = soundBank.GetCue("stage6 loop");
                            }
                        }
                    }
                    else
                    {
                        if (all_e.stage_number == 1)
                        {
                            cue = soundBank.GetCue("stage1 boss loop");
                        }
                        if (all_e.stage_number == 2)
                        {
                            cue = soundBank.GetCue("stg2 stage2 boss");
                        }
                        if (all_e.stage_number == 3)
                        {
                            cue = soundBank.GetCue("stage3 boss loop");
                        }
                        if (all_e.stage_number == 4)
                        {
                            cue = soundBank.GetCue("stage4 boss loop");
                        }
                        if (all_e.stage_number == 5)
                        {
                            cue = soundBank.GetCue("stage5 boss loop");
                        }
                    }
                    cue.Play();
                    fade_out_music = 0;
                    // Clearing the flag makes the cue switch happen only once per request.
                    stage.void_music_flg();
                }

                // ステージクリア等の場合
                if (stage.change_flg != 0)
                {
                    // game_end is called every frame while change_flg is non-zero, because its
                    // work is split across the blackout's states.
                    game_end(stage.change_flg);
                }
            }
        }

        /// <summary>
        /// ゲーム開始(メニュー→ゲーム画面)
        /// </summary>
        private void game_start()
        {
            // Runs only from the menu state; menu_update calls it while game_mode is still 0.
            if (game_mode == 0)
            {
                eye_state.re_set();

                for (int i = 0; i < BF_MAX; i++ )
                {
                    key_buffer[i] = 0;
                }

                // Reloading here picks up joystick mapping changes saved from the config menu.
                load_config();

                GC.Collect();

                // The seed is drawn even for playback, where load_rep_file_main then overwrites
                // it.
                int r = rnd.Next(0, 100);
                Random_Seed = r;

                // In playback the file is loaded first, then all_e is reset with the recorded
                // seed, then the recorded starting state is applied; saving is off.
                if (replay_flg == 1)
                {
                    all_e.save_replay_flg = 0;
                    if (next == 200)
                    {
                        load_replay_random();
                    }
                    if (next == 300)
                    {
                        load_replay();
                    }
                    Components.Add(all_e);
                    all_e.re_set(eye_state, Random_Seed);
                    set_rep_state();
                }
                else
                {
                    Components.Add(all_e);
                    all_e.re_set(eye_state, Random_Seed);
                    // Only live games arm saving; game_end writes the replay only if this is still
                    // 1.
                    all_e.save_replay_flg = 1;
                }
                        
                // Practice always clears the save flag, so practice runs are never recorded.
                if (all_e.stage_practice == 1)
                {
                    all_e.save_replay_flg = 0;
                    stage = new STAGE_PRACTICE(this, eye_state, all_e, Random_Seed, 0);
                }
                else
                {
                    // Stage numbers 1 to 6 pick their own class; any other value falls back to
                    // STAGE_01.
                    if (all_e.stage_number == 1)
                    {
                        stage = new STAGE_01(this, eye_state, all_e, Random_Seed);
                    }
                    else if (all_e.stage_number == 2)
                    {
                        stage = new STAGE_02(this, eye_state, all_e, Random_Seed);
                    }
                    else if (all_e.stage_number == 3)
                    {
                        stage = new STAGE_03(this, eye_state, all_e, Random_Seed);
                    }
                    else if (all_e.stage_number == 4)
                    {
                        stage = new STAGE_04(this, eye_state, all_e, Random_Seed);
                    }
                    else if (all_e.stage_number == 5)
                    {
                        stage = new STAGE_05(this, eye_state, all_e, Random_Seed);
                    }
                    else if (all_e.stage_number == 6)
                    {
                        stage = new STAGE_06(this, eye_state, all_e, Random_Seed);
                    }
                    else
                    {
                        stage = new STAGE_01(this, eye_state, all_e, Random_Seed);
                    }
                }
                Components.Add(stage);
                dispose_flg = false;

                GC.Collect();

                game_mode = 1;

                // The timestamp is ten digits: two each for year, month, day, hour and minute.
                // save_replay puts it in the file name.
                stage_start_time = System.DateTime.Now.ToString("yyMMddHHmm");
            }
        }

        /// <summary>
        /// ゲーム終了(ゲーム画面→メニュー)
        /// </summary>
        /// <param name="end_type">終了の種類</param>
        private void game_end(int end_type)
        {
            //end_type
            //1 : クリア
            //2 : ゲームオーバー
            //3 : スタートメニューへ戻る
            //10: 次のステージへ進むクリア
            //99: エンディング
            if (black.get_flg() == 0)
            {
                // This first phase starts the blackout and the music fade; game over passes mode 0
                // to black.start and every other end passes mode 3.
                fade_out_music = 1;
                if (end_type == 2)
                {
                    black.start(0, 240);
                }
                else
                {
                    black.start(3, 240);
                }
            }
            if (black.get_flg() == 2)
            {
                // Setting 3 at once makes this teardown run a single time, even though game_end is
                // called every frame.
                black.set_flg(3);

                // Saves only live play that still has the flag set; Escape, the pause menu and
                // practice all clear it.
                if (replay_flg == 0 && all_e.save_replay_flg == 1)
                {
                    all_e.save_replay_flg = 0;
                    save_replay();
                }
                all_e.stage_practice = 0;
                stage.Dispose();

                all_e.dispose_set();
                // all_e leaves Components here and game_start adds it back, so it is never in the
                // list twice.
                Components.Remove(all_e);

                dispose_flg = true;

                for (int i = 0; i < BF_MAX; i++)
                {
                    key_buffer[i] = 0;
                }
                kb_index = 0;
                GC.Collect();

                game_mode = 0;

                // A clear in live play returns to the weapon menu; type 10 also advances the
                // stage, wrapping 6 back to 1. In playback, or for other end types, all_e's state
                // is reset instead.
                if (end_type == 1 || end_type == 10)
                {
                    if (replay_flg == 0)
                    {
                        if (end_type == 10)
                        {
                            all_e.stage_number++;
                            if (all_e.stage_number > 6)
                            {
                                all_e.stage_number = 1;
                            }
                        }
                        weapon.return_menu();
                        menu = weapon;
                    }
                    else
                    {
                        all_e.re_set_state();
                    }
                }
                else
                {
                    all_e.re_set_state();
                }
                // An ending in playback is turned into type 3 so that the code below routes it to
                // the start menu.
                if (end_type == 99)
                {
                    if (replay_flg == 0)
                    {
                        end.re_set();
                        menu = end;
                    }
                    else
                    {
                        end_type = 3;
                    }
                }
                if (end_type == 2)
                {
                    logo.re_set();
                    menu = logo;
                }
                // Playback always ends at the start menu, overriding any menu chosen above; for
                // example, a replayed clear of type 1 lands here.
                if (end_type == 3 || replay_flg == 1)
                {
                    start.re_set();
                    menu = start;
                }
                // Menu music restarts for clears, returns to the start menu and any playback; live
                // game over and live endings do not start it here.
                if (end_type == 1 || end_type == 10 || end_type == 3 || replay_flg == 1)
                {
                    cue.Stop(AudioStopOptions.Immediate);
                    cue = soundBank.GetCue("menu");
                    cue.Play();
                    fade_out_music = 0;
                }
                // The chosen menu is added only now, after the stage and all_e have been removed.
                Components.Add(menu);

                GC.Collect();
                eye_state.re_set();
            }
        }

        /// <summary>
        /// メニュー画面
        /// </summary>
        private void menu_update()
        {
            // Acts only in the menu state, and only once the current menu reports it has finished
            // with get_flg 1.
            if (game_mode == 0 && menu.get_flg() == 1)
            {
                if (black.get_flg() == 0)
                {
                    fade_out_music = 1;
                    // Going to the logo (type 0) passes blackout mode 0; every other target passes
                    // mode 3.
                    if (menu.get_next_menu_type() == 0)
                    {
                        black.start(0, 120);
                    }
                    else
                    {
                        black.start(3, 120);
                    }
                }
                if (black.get_flg() == 2)
                {
                    black.set_flg(3);
                    // The outgoing menu's type is kept so the weapon menu can tell whether menu
                    // music is already playing.
                    int before = menu.get_menu_type();
                    next = menu.get_next_menu_type();
                    GC.Collect();
                    // Values below 99 switch to another menu; 99 starts a live game, 200 a random
                    // automatic replay and 300 the replay chosen in the replay menu.
                    if (next < 99)
                    {
                        Components.Remove(menu);
                        menu.Dispose();

                        if (next == 0)
                        {
                            logo.re_set();
                            menu = logo;
                        }
                        else if (next == 1)
                        {
                            start.re_set();
                            menu = start;
                            cue.Stop(AudioStopOptions.Immediate);
                            cue = soundBank.GetCue("menu");
                            cue.Play();
                            fade_out_music = 0;
                            all_e.re_set_state();
                        }
                        else if (next == 2)
                        {
                            weapon.re_set();
                            menu = weapon;
                            // Coming from the start menu (type 1), the menu cue started there
                            // keeps playing instead of restarting.
                            if (before != 1)
                            {
                                cue.Stop(AudioStopOptions.Immediate);
                                cue = soundBank.GetCue("menu");
                                cue.Play();
                            }
                            fade_out_music = 0;
                        }

                        else if (next == 3)
                        {
                            conf.re_set();
                            menu = conf;
                        }
                        else if (next == 4)
                        {
                            replay.re_set();
                            menu = replay;
                        }
                        else
                        {
                            // Any other value below 99 falls back to the start menu.
                            start.re_set();
                            menu = start;
                        }
                        Components.Add(menu);

                    }
                    else if (next == 99)
                    {
                        // replay_flg must be set before game_start, which reads it to choose
                        // between loading a file and recording.
                        replay_flg = 0;
                        Components.Remove(menu);
                        menu.Dispose();
                        game_start();
                    }
                    else if (next == 200)
                    {
                        replay_flg = 1;
                        Components.Remove(menu);
                        menu.Dispose();
                        game_start();
                    }
                    else if (next == 300)
                    {
                        replay_flg = 1;
                        // The file name is taken before the replay menu is disposed, and
                        // load_replay uses it inside game_start.
                        RepFN = replay.get_rep_name();
                        Components.Remove(menu);
                        menu.Dispose();
                        game_start();
                    }
                    GC.Collect();
                }
            }
        }
    }
}
