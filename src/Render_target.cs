/*
 * Renders a scene into a 640x480 off-screen colour target with its own depth-stencil buffer, then
 * composites the captured image onto the screen as a full sprite. The calls must come in order:
 * being() saves the device's depth-stencil and binds the target, drawing and clear() then go into
 * it, and end() restores the buffer and captures the result into tex. draw_sprite chooses the
 * blending for that texture. draw_white_tex draws a tinted plain texture, for example as a fade.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;

using jalvaNex;

namespace jalvaNex
{
    // レンダーターゲットに描画
    class Render_target : DrawableGameComponent
    {
        // 情報の受け取り
        private Game this_game;
        private EYE_STATE eye;

        // オフスクリーン
        RenderTarget2D renderTarget; // レンダーターゲット
        DepthStencilBuffer old;      // 標準の深度ステンシル
        DepthStencilBuffer now;      // 使用する深度ステンシル
        Texture2D tex;

        Texture2D white_tex;

        SpriteBatch sprite;

        // フィルタエフェクト
        Effect wave_ef;

        //------------------------------------------------------
        public Render_target(Game game, EYE_STATE E, int Random_Seed)
            : base(game)
        {
            this_game = game;
            eye = E;

            // Components with a lower DrawOrder are drawn first, so this one draws before
            // components such as the enemy set to 50.
            this.DrawOrder = 20;
        }//Render_target

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }//Dispose

        // リソースロード------------------------------------------
        protected override void LoadContent()
        {
            //古いデバイスバッファを保存しておくための入れ物を作る
            old = GraphicsDevice.DepthStencilBuffer;

            //スプライト用の画像取得
            renderTarget =
                new RenderTarget2D(
                GraphicsDevice,
                640,
                480,
                0,
                SurfaceFormat.Color);

            // being() installs this buffer while the target is bound, and end() swaps the saved
            // buffer back.
            now = GfxComponent.CreateDepthStencil(renderTarget, DepthFormat.Depth24Stencil8Single);

            sprite = new SpriteBatch(GraphicsDevice);

            // One being/clear/end pass fills the target with opaque mid-grey and sets tex, so
            // draw_sprite has a texture before any scene has been rendered into it.
            being();
            clear(new Vector4(0.5f, 0.5f, 0.5f, 1));
            end();

            white_tex = this_game.Content.Load<Texture2D>("TEX/white");

            wave_ef = this_game.Content.Load<Effect>("FX/sprite_wave");

        }//LoadContent

        // 更新----------------------------------------------------
        public override void Update(GameTime gameTime)
        {

        }//Update

        //---------------------
        // モデルで使うレンダーターゲットを作る
        //---------------------
        // 次のレンダーターゲットの画像化
        // 描画
        public void being() // ターゲットに描画開始
        {
            // Saving the buffer on every call lets end() restore whatever was active. Calls must
            // pair being then end, because a second being() before end() would overwrite old with
            // now.
            old = GraphicsDevice.DepthStencilBuffer;     // 元を保存
            GraphicsDevice.DepthStencilBuffer = now;     // 描画
            GraphicsDevice.SetRenderTarget(0, renderTarget);
        }//begin

        public void clear(Vector4 COL)
        {
            // Clears whatever target is bound, so it only affects the off-screen image when called
            // between being() and end().
            GraphicsDevice.Clear(new Microsoft.Xna.Framework.Graphics.Color(COL));
        }//clear

        // 終了
        public void end() // ターゲットに描画終了
        {
            GraphicsDevice.SetRenderTarget(0, null);
            GraphicsDevice.DepthStencilBuffer = old;
            // tex is refreshed only here, so draw_sprite always shows the result of the last
            // completed being/end pass.
            tex = renderTarget.GetTexture();
        }//end

        //---------------------
        // 合成
        //---------------------
        public void draw_sprite(int render_type, Vector4 COL)
        {
            // render_type 0 uses the SpriteBatch defaults. 1 adds colours, so dark pixels change
            // little. 10 draws with blending off inside the wave effect's begin and first pass.
            // Any other value uses alpha blending. COL tints the sprite in every case.
            if (render_type == 0)
            {
                sprite.Begin();
                sprite.Draw(tex, new Vector2(0, 0), new Color(COL));
                sprite.End();
            }
            else if (render_type == 1)
            {
                sprite.Begin(SpriteBlendMode.Additive);
                sprite.Draw(tex, new Vector2(0, 0), new Color(COL));
                sprite.End();
            }
            else if (render_type == 10)
            {
                sprite.Begin(SpriteBlendMode.None, SpriteSortMode.Deferred, SaveStateMode.None);

                // 効果適用開始
                wave_ef.Begin();

                wave_ef.CurrentTechnique.Passes[0].Begin();

                sprite.Draw(tex, new Vector2(0, 0), new Color(COL));

                wave_ef.CurrentTechnique.Passes[0].End();

                // 効果適用停止
                wave_ef.End();

                sprite.End();
            }
            else
            {
                sprite.Begin(SpriteBlendMode.AlphaBlend);
                sprite.Draw(tex, new Vector2(0, 0), new Color(COL));
                sprite.End();
            }
        }//draw_sprite

        /// <summary>
        /// Draws the white texture at the screen origin at its own size, tinted and faded by COL.
        /// </summary>
        public void draw_white_tex(Vector4 COL)
        {
            sprite.Begin(SpriteBlendMode.AlphaBlend);
            sprite.Draw(white_tex, new Vector2(0, 0), new Color(COL));
            sprite.End();
        }//draw_white_tex
    }//Render_target

}//jalvaNex
