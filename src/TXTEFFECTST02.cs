/*
 * Shows short-lived text sprites, cut from one sprite-sheet texture, at projected 3D positions
 * with a timed fade-in, hold and fade-out. set_text_flg claims the first free slot and records its
 * type, position and base scale. Each Update then runs move(), which advances that slot's timer,
 * derives its color, additive glow color and scale from the timer, and frees the slot once the
 * timer runs past its end. draw_text projects every active slot to the screen and draws it in
 * three sprite passes, one alpha-blended and two additive. Updates are skipped while the slow
 * state reports true, which freezes every slot.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace jalvaNex
{
    class TXTEFFECTST02 : TEX_base
    {
        /// <summary>
        /// Size of the per-slot arrays declared here, also passed to the base constructor.
        /// </summary>
        const int J_MAX = 20; // 文字のビット状態確認最大数

        Texture2D TXT_FONT; // フォント

        /// <summary>
        /// Base scale per slot, taken from the S argument of set_text_flg and multiplied into the
        /// animated scale on every update.
        /// </summary>
        Vector3[] scale_def = new Vector3[J_MAX]; // 大きさのデフォルト

        private ALL_Slow slow;

        SpriteBatch spriteBatch;

        // 大きさの変更タイプ
        int[] scale_type = new int[J_MAX]; // 0 特になし

        // 演出で使用する τ
        int[] text_flg = new int[J_MAX];
        /// <summary>
        /// Sprite cell index per slot. Values 0 to 5 select the first row of 100-pixel cells and 6
        /// to 11 the second row. Types above 5 also cycle through 6 to 11 while shown and are drawn
        /// only in the first additive pass.
        /// </summary>
        int[] tex_type = new int[J_MAX];

        // 色加算
        Vector4[] color_add = new Vector4[J_MAX];

        public TXTEFFECTST02(Game game, EYE_STATE E, ALL_Slow S, int Random_Seed)
            : base(J_MAX, game, E, Random_Seed)
        {
            this_game = game;

            slow = S;

            rnd = new Random(Random_Seed);

            // テクスチャーの読み込み
            TXT_FONT = this_game.Content.Load<Texture2D>("TEXTEFFECT/TEXT_EF_ST02");

            // エフェクトの表示フラグ格納先の初期化
            for (int i = 0; i < C_MAX; i++)
            {
                flg[i] = false;

                // 動いた動いてない
                moved_flg[i] = false;

                // 今の自分の座標を０初期化
                pos[i] = Vector3.Zero;

                // 前回処理していた場所の座標初期化
                old_pos[i] = Vector3.Zero;

                // 前回処理していた向いていた方向０初期化
                old_roll[i] = Vector3.Zero;

                // 前回処理していた場所のベクトル初期化
                old_v[i] = Vector3.Zero;

                // 自分の方向を０初期化
                roll[i] = Vector3.Zero;

                // 自分の大きさを１初期化
                scale[i] = Vector3.One;
                // A base scale of one leaves the animated scale unchanged until set_text_flg
                // supplies S.
                scale_def[i] = Vector3.One;

                // 速度を０初期化
                speed[i] = Vector3.Zero;

                // 加速度を０初期化
                accel[i] = Vector3.Zero;

                // 行動タイマーを０初期化
                action_timer[i] = 0;

                // 残り時間０初期化
                lost_timer[i] = 0;

                // 残り時間のデフォルト
                lost_timer_def[i] = 0;

                move_roll[i] = Vector3.Zero;

                roll_speed[i] = Vector3.Zero;

                // α値を-1で初期化
                alfa[i] = -1;

                // 色を１初期化
                color[i] = Vector4.One;

                tex_type[i] = 0;
            }

            // 描画順序設定
            DrawOrder = 90;
        }

        /// <summary>
        /// グラフィック初期化
        /// </summary>
        protected override void LoadContent()
        {
            // 現在のグラフィックデバイスの取得
            spriteBatch = new SpriteBatch(GraphicsDevice);
        }

        /// <summary>
        /// 初期化
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
        }

        public override void Update(GameTime gameTime)
        {
            // While the slow state for index 0 is set, timers, colors and scales keep their last
            // values, but Draw still shows the slots.
            if (slow.get_slow(0))
            {
                return;
            }

            // テクスト動作
            move();
        }

        /// <summary>
        /// テクスト動作
        /// </summary>
        protected void move()
        {
            for (int i = 0; i < C_MAX; i++)
            {
                // テクスト設定処理
                if (flg[i])
                {
                    // 経過時間算出
                    text_flg[i] += 10;

                    // The base color is 0.4 gray with full alpha, so the normal pass never reaches
                    // full brightness; ca is the tint used by the additive passes.
                    Vector4 c = new Vector4(1, 1, 1, 1) * 0.4f;
                    c.W = 1;

                    Vector4 ca = new Vector4(0.2f, 0.4f, 0.6f, 1f);

                    // rr first marks the end of the fade-in at 120. It is raised to 240 below to
                    // mark the start of the fade-out, and the slot ends once the timer exceeds rr
                    // + 120 = 360.
                    float rr = 120f;
                    scale[i] = new Vector3(1, 1, 1);
                    // 出現中はフェードイン
                    if (text_flg[i] < rr)
                    {
                        // The fade-in ramps color linearly with the timer. At text_flg 60 the
                        // color is (0.2, 0.2, 0.2, 0.5), X scale is 0.5 and Z scale is (600 - 240)
                        // / 120 = 3, so the sprite starts narrow and tall and settles toward 1 by
                        // 1.
                        color[i] = c * (text_flg[i] / rr);
                        color_add[i] = ca * (text_flg[i] / rr);
                        scale[i] = new Vector3(1, 1, 1);
                        if (tex_type[i] < 6)
                        {
                            scale[i].X *= (text_flg[i] / rr);
                            scale[i].Z *= ((rr * 5f - text_flg[i] * 4) / rr);
                        }
                    }

                    // Between 120 and 240 neither branch runs. Scale stays at the 1 set above and
                    // the colors keep their last fade-in values (110/120 of full).
                    rr += 120;
                    if (text_flg[i] > rr)
                    {
                        // The fade-out falls linearly over 100 timer units, from 240 to 340. At
                        // text_flg 290 the color factor is 0.5, X scale is (50 * 5) / 100 = 2.5
                        // and Z scale is 0.5, so the sprite stretches wide and flattens as it
                        // fades.
                        color[i] = c * (((rr + 100) - text_flg[i]) / 100f);
                        color_add[i] = ca * (((rr + 100) - text_flg[i]) / 100f);
                        scale[i] = new Vector3(1, 1, 1);
                        if (tex_type[i] < 6)
                        {
                            scale[i] = new Vector3(1, 1, 1);
                            scale[i].X *= ((text_flg[i] - rr) * 5f )/ 100f;
                            scale[i].Z *= (((rr + 100) - text_flg[i]) / 100f);
                        }
                        else
                        {
                            // For glint types the glow is squared component by component, so it
                            // fades faster; at factor 0.5 the tint (0.1, 0.2, 0.3, 0.5) becomes
                            // (0.01, 0.04, 0.09, 0.25).
                            color_add[i] *= color_add[i];
                        }
                    }

                        // 大きさ変更
                        scale[i] *= scale_def[i];

                    // 文字によっては縁を光らせる演出を行う
                    if (tex_type[i] > 5 && (text_flg[i] / 10) % 4 == 0)
                    {
                        // ループ
                        tex_type[i]++;
                        // Integer division by 10 counts updates, so glint types step once every
                        // fourth update (timer 40, 80, ...) and wrap from 11 back to 6.
                        if (tex_type[i] > 11)
                        {
                            tex_type[i] = 6;
                        }
                    }

                    // Fires at timer 370, the first update past 360. The slot is freed and reset
                    // so set_text_flg can reuse it.
                    if (text_flg[i] > rr + 120)
                    {
                        flg[i] = false;
                        text_flg[i] = 0;
                        color[i] = Vector4.Zero;
                    }
                }
            }
        }

        // テクストを設定
        public void set_text_flg(int type, Vector3 P, Vector3 S)
        {
            // テクストの数だけ繰り返す
            for (int i = 0; i < C_MAX; i++)
            {
                // もしテクストの設定が無いなら
                if (flg[i] == false)
                {
                    // ステージ名の種類登録
                    tex_type[i] = type;

                    // テクスト数の初期化、色の初期化
                    text_flg[i] = 0;
                    // Only the first free slot is filled; setting i to C_MAX ends the loop. When
                    // every slot is busy the request is dropped. Starting from zero color keeps a
                    // new slot invisible until its first fade-in step.
                    color[i] = Vector4.Zero;
                    color_add[i] = Vector4.Zero;

                    // ポジション設定
                    pos[i] = P;

                    // テクストの大きさの初期化
                    scale_def[i] = S;

                    // ステージ名の設定テクストをたてる
                    flg[i] = true;

                    // 終了
                    i = C_MAX;
                }
            }
        }

        /// <summary>
        /// 2Dオブジェクトの描画
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // Inactive slots are skipped inside draw_text.
            draw_text();
        }

        // 描画
        public void draw_text()
        {
            // The viewport is used to project world positions into screen pixels.
            Viewport v = this_game.GraphicsDevice.Viewport;

            // There are three passes over all slots. Pass 0 uses default alpha blending with
            // color. Passes 1 and 2 use additive blending with color_add and a scale that grows
            // with the pass, which forms a glow around the text.
            for (int j = 0; j < 3; j++)
            {
                Texture2D texD;
                if (j == 0)
                {
                    texD = TXT_FONT;
                    // ２Ｄ描画の開始
                    spriteBatch.Begin();
                }
                else
                {
                    // Both branches use the same texture; only the blend mode differs.
                    texD = TXT_FONT;
                    // ２Ｄ描画の開始
                    spriteBatch.Begin(SpriteBlendMode.Additive);
                }

                for (int i = 0; i < C_MAX; i++)
                {
                    if (flg[i])
                    {
                        // Types 0 to 5 are drawn in all three passes. Glint types 6 and up are
                        // drawn only in pass 1, so they appear only as additive glow.
                        if (tex_type[i] < 6 || j == 1)
                        {
                            // The identity world matrix means pos is projected as a world
                            // position; only X and Y of the result are kept.
                            Vector3 vec = v.Project(pos[i], eyes.get_projection(), eyes.get_view(), Matrix.Identity);

                            // Vector3 をＶｅｃｔｏｒ２に落とす
                            Vector2 vec2 = new Vector2(vec.X, vec.Y);

                            Vector4 d_p;
                            if (j == 0)
                            {
                                d_p = color[i];
                            }
                            else
                            {
                                d_p = color_add[i];
                            }

                            // The extra scale grows with the pass number and the timer, and pass 0
                            // always gets 1. For pass 1 at text_flg 300, s = 1 + 0.01 * 3 = 1.03
                            // and sC = 1.03 + 0.5 * 1 * 1 = 1.53.
                            float s = 1f + (0.01f * j) * (text_flg[i]/100f);
                            float sC = s + (0.5f * j) * (text_flg[i] / 300f) * (text_flg[i] / 300f);

                            // These are cell offsets in the texture. The draw below centers the
                            // 100 by 100 cell on the projected point through origin (50, 50) and
                            // scales it by scale X horizontally and scale Z vertically, times sC.
                            int cc_x = 0;
                            int cc_y = 0;
                            if (tex_type[i] <= 5)
                            {
                                // Type 3 reads the cell at x 300, y 0; type 8 reads the cell at x
                                // 200, y 100.
                                cc_x = 100 * tex_type[i];
                            }
                            if (tex_type[i] > 5)
                            {
                                cc_x = 100 * (tex_type[i] - 6);
                                cc_y = 100;
                            }

                            // テクストの表示
                            spriteBatch.Draw(texD, vec2,
                                new Rectangle(cc_x, cc_y, 100, 100),
                                new Color(d_p), 0.0f,
                                new Vector2(50, 50), new Vector2(scale[i].X, scale[i].Z) * sC,
                                SpriteEffects.None, 0);
                                
                        }
                    }
                }
                // ２Ｄ描画の終了
                spriteBatch.End();
            }
        }
    }
}
