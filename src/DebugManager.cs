using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace jalvaNex
{
    /// <summary>
    /// デバッグ情報を描画するのに必要な各種機能を提供するクラスです。
    /// </summary>
    /// <remarks>
    /// このクラスは AddService で登録され、IServiceProvider.GetService(typeof(DebugManager)) から
    /// 参照できます。
    /// </remarks>
    public class DebugManager : DrawableGameComponent
    {
        /// <summary>
        /// コンポーネント専用のローカルなコンテンツマネージャーを取得します。
        /// 主にスプライトフォントやテクスチャなどのバイナリを取り扱います。
        /// </summary>
        public ContentManager Content
        {
            get;
            private set;
        }

        /// <summary>
        /// コンポーネント内部の描画処理に必要とし、共有に使用されるスプライトバッチクラスを取得します。
        /// </summary>
        public SpriteBatch SpriteBatch
        {
            get;
            private set;
        }

        /// <summary>
        /// 今のところ唯一の 1x1 の白いテクスチャを取得します。
        /// </summary>
        public Texture2D WhiteTexture
        {
            get;
            private set;
        }

        /// <summary>
        /// コンポーネント内部の描画処理で、各種のデバッグ情報を表示するのに
        /// 必要とするデバッグフォントを取得します。
        /// </summary>
        public SpriteFont DebugFont
        {
            get;
            private set;
        }

        /// <summary>
        /// DebugManager コンポーネントの新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="game">コンポーネントを関連付ける Game。</param>
        /// <remarks>
        /// ゲームで共有されるサービスとして DebugManager を登録しているので、
        /// 依存する他のコンポーネントから Game.Services.GetService でこのコンポーネントの
        /// 各種機能を取得できます。
        /// </remarks>
        public DebugManager(Game game)
            : base(game)
        {
            // Registered in the constructor so other components can look it up before Initialize
            // runs. AddService throws on a second registration of the same type, so only one per
            // Game is allowed.
            Game.Services.AddService(typeof(DebugManager), this);
            // A separate ContentManager rooted at Content/Debug, so "DebugFont" resolves inside
            // that folder.
            Content = new ContentManager(game.Services);
            Content.RootDirectory = "Content/Debug";
            // Disabled and hidden, so the component never updates or draws by itself; it only
            // supplies resources to others.
            Enabled = false;
            Visible = false;
        }

        /// <summary>
        /// スプライトバッチ、フォント、テクスチャ等の作成に関する処理を書く部分です。
        /// </summary>
        protected override void LoadContent()
        {
            SpriteBatch = new SpriteBatch(GraphicsDevice);
            DebugFont = Content.Load<SpriteFont>("DebugFont");

            // SpriteBatch can stretch and tint this single white pixel to draw filled rectangles
            // and lines.
            WhiteTexture = new Texture2D(GraphicsDevice, 1, 1);
            Color[] color = new Color[] { Color.White };
            WhiteTexture.SetData(color);

            base.LoadContent();
        }
    }
}
