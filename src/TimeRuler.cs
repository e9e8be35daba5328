/*
 * Measures real time from StartFrame to Draw and shows it as a bar along the bottom of the
 * viewport, where the full bar width stands for 1/60 second. StartFrame and Draw share the
 * stopwatch: StartFrame restarts it, and Draw reads it without stopping it. Initialize must run
 * before Draw, because Draw borrows the SpriteBatch and white texture held by the DebugManager
 * service. If StartFrame is never called, Elapsed stays zero and only the black background is
 * drawn.
 */
using System;
using System.Diagnostics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace jalvaNex
{
    /// <summary>
    /// 1 フレームの処理時間をバーで表示するコンポーネントです。
    /// </summary>
    /// <remarks>
    /// バーの全幅が 1/60 秒です。DebugManager のリソースを使います。
    /// </remarks>
    public class TimeRuler : DrawableGameComponent
    {
        // バー全幅の時間
        static readonly TimeSpan frameSpan = TimeSpan.FromSeconds(1.0 / 60.0);

        // バーの余白と高さ
        const int barMargin = 16;
        const int barHeight = 8;

        DebugManager debugManager;

        // フレーム開始からの実時間
        Stopwatch stopwatch = new Stopwatch();

        /// <summary>
        /// TimeRuler コンポーネントの新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="game">コンポーネントを関連付ける Game。</param>
        public TimeRuler(Game game)
            : base(game)
        {
        }

        /// <summary>
        /// DebugManager をサービスから取得します。
        /// </summary>
        public override void Initialize()
        {
            // The `as` cast gives null both when no service is registered and when it has another
            // type, so the check reports the problem here rather than as a NullReferenceException
            // in Draw.
            debugManager = Game.Services.GetService(typeof(DebugManager)) as DebugManager;
            if (debugManager == null)
                throw new InvalidOperationException("DebugManager が登録されていません。");

            base.Initialize();
        }

        /// <summary>
        /// フレームの開始を記録します。Update の最初に呼びます。
        /// </summary>
        public void StartFrame()
        {
            // Reset zeroes the previous frame's time; Start alone would keep adding to it.
            stopwatch.Reset();
            stopwatch.Start();
        }

        /// <summary>
        /// フレーム開始からここまでの時間をバーで描画します。
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // Drawn after the game's own drawing (DrawOrder 100), so this is nearly the whole
            // frame's work.
            double ratio = stopwatch.Elapsed.TotalSeconds / frameSpan.TotalSeconds;

            // On an 800x600 viewport, width is 768 and y is 576; a ratio of 0.5 gives a 384-pixel
            // bar.
            int width = GraphicsDevice.Viewport.Width - barMargin * 2;
            int y = GraphicsDevice.Viewport.Height - barMargin - barHeight;
            // The ratio is clamped at 1, so a frame that runs over the budget fills the whole
            // width and shows in red.
            int barWidth = (int)(width * Math.Min(ratio, 1.0));

            // 1/60 秒以内なら緑、超えたら赤
            Color barColor = ratio <= 1.0 ?
                new Color(new Vector4(0.0f, 1.0f, 0.0f, 1.0f)) :
                new Color(new Vector4(1.0f, 0.0f, 0.0f, 1.0f));

            SpriteBatch spriteBatch = debugManager.SpriteBatch;
            spriteBatch.Begin();
            // The black full-width background is drawn first so that the coloured fill lands on
            // top of it.
            spriteBatch.Draw(debugManager.WhiteTexture,
                new Rectangle(barMargin, y, width, barHeight), Color.Black);
            spriteBatch.Draw(debugManager.WhiteTexture,
                new Rectangle(barMargin, y, barWidth, barHeight), barColor);
            spriteBatch.End();

            base.Draw(gameTime);
        }
    }
}
