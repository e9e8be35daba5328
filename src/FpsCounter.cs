/*
 * Shows frames per second, counted as Draw calls over accumulated game time. Draw adds one frame
 * and the elapsed game time. It recomputes the rate on every frame while the first second is
 * filling and then once per completed second, and it draws the cached text with the DebugManager's
 * SpriteBatch and font. Initialize takes the DebugManager from the game services and throws if
 * none is registered, so that service must exist before this component initializes.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace jalvaNex
{
    /// <summary>
    /// FPS を計測して表示するコンポーネントです。
    /// </summary>
    /// <remarks>
    /// ゲーム時間 1 秒ごとに描画されたフレーム数を数えます。DebugManager のリソースを使います。
    /// </remarks>
    public class FpsCounter : DrawableGameComponent
    {
        // 計測する間隔 (ゲーム時間)
        static readonly TimeSpan sampleSpan = TimeSpan.FromSeconds(1);

        // 表示位置
        static readonly Vector2 position = new Vector2(560, 8);

        DebugManager debugManager;

        // 今の計測区間で描画したフレーム数と経過したゲーム時間
        int frameCount;
        /// <summary>
        /// Sums ElapsedGameTime, so the count is against game time, not wall-clock time.
        /// </summary>
        TimeSpan sampleTime;

        // 最初の区間が終わったか
        bool sampled;

        int fps;
        /// <summary>
        /// Rebuilt only when the rounded value changes, so steady frames make no new string.
        /// </summary>
        string fpsText = "FPS: 0";

        /// <summary>
        /// FpsCounter コンポーネントの新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="game">コンポーネントを関連付ける Game。</param>
        public FpsCounter(Game game)
            : base(game)
        {
        }

        /// <summary>
        /// DebugManager をサービスから取得します。
        /// </summary>
        public override void Initialize()
        {
            debugManager = Game.Services.GetService(typeof(DebugManager)) as DebugManager;
            if (debugManager == null)
                throw new InvalidOperationException("DebugManager が登録されていません。");

            base.Initialize();
        }

        /// <summary>
        /// フレームと経過したゲーム時間を数えて FPS を描画します。
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            frameCount++;
            sampleTime += gameTime.ElapsedGameTime;

            // Frames / seconds, rounded. Before the first full second the value so far is shown.
            if (sampleTime > TimeSpan.Zero && (!sampled || sampleTime >= sampleSpan))
            {
                // 60 frames over 1.0 s gives 60; 3 frames over 0.05 s also gives 60.
                int value = (int)Math.Round(frameCount / sampleTime.TotalSeconds);
                if (value != fps)
                {
                    fps = value;
                    fpsText = "FPS: " + fps;
                }

                if (sampleTime >= sampleSpan)
                {
                    sampled = true;
                    frameCount = 0;
                    // Time past the one-second mark is dropped with the reset.
                    sampleTime = TimeSpan.Zero;
                }
            }

            SpriteBatch spriteBatch = debugManager.SpriteBatch;
            spriteBatch.Begin();
            spriteBatch.DrawString(debugManager.DebugFont, fpsText, position, Color.White);
            spriteBatch.End();

            base.Draw(gameTime);
        }
    }
}
