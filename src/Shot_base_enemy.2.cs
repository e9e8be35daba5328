/*
 * Base drawable component for enemy shot pools: Update converts elapsed game time to seconds and
 * passes it to UpdateGameObjects, which subclasses override, and hit_check defaults to no damage.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

namespace jalvaNex
{
    class Shot_base_enemy : DrawableGameComponent
    {
        protected Game this_game;
        protected ContentManager contents;
        protected All_effect all_e;


        public Shot_base_enemy(Game game)
            : base(game)
        {
            this.this_game = game;
            // A separate ContentManager on the game's services; the subclass shown loads through
            // this_game.Content instead.
            this.contents = new ContentManager(game.Services);
        }


        /// <summary>
        /// ゲームを更新
        /// </summary>
        /// <param name="gameTime"></param>
        public override void Update(GameTime gameTime)
        {
            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;

            this.UpdateGameObjects(dt);
        }

        protected virtual void UpdateGameObjects(float dt)
        { }


        public virtual float hit_check(Vector3 P, Vector4 H)
        {
            return 0;
        }
    }
}
